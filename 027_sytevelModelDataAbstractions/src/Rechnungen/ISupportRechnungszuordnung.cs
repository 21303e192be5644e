/*
 * Supplies the keys for assigning something to an invoice: prescription type, patient, issuer and
 * recipient IK, invoice circle, and a nullable id of another recipient.
 */
using System;
using sytevel.Model.Data.Abstractions.Kartei.Enumerations;

namespace sytevel.Model.Data.Abstractions.Rechnungen
{
    public interface ISupportRechnungszuordnung
    {
        Verordnungstyp Verordnungstyp { get; }
        Guid? AndererRechnungsempfaengerId { get; }
        string RechnungsempfaengerIK { get; }
        Guid PatientId { get; }
        string RechnungsstellerIK { get; }
        string Rechnungskreis { get; }
    }
}
