/*
 * An invoice issuer that adds a read-only tax number and a VAT-exemption flag to the inherited
 * support interfaces.
 */
using sytevel.Common.Data.Abstractions;
using sytevel.Model.Data.Abstractions.Abstract;

namespace sytevel.Model.Data.Abstractions.Rechnungen
{
    public interface IRechnungssteller : ISupportBezeichnung, ISupportAktiv, ISupportInstitution, ISupportAdresse, ISupportIBAN
    {
        string Steuernummer { get; }
        bool Umsatzsteuerbefreit { get; }
    }
}
