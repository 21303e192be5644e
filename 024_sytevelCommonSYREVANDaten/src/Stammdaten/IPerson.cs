/*
 * Extends the address contract with settable names, a nullable birthday and a Geschlecht;
 * IMitarbeiter and IPatient build on it.
 */
using sytevel.Common.SYREVAN.Daten.Stammdaten.Enumerationen;
using System;

namespace sytevel.Common.SYREVAN.Daten.Stammdaten
{
    public interface IPerson : IAdresse
    {
        string Nachname { get; set; }
        string Vorname { get; set; }
        DateTime? Geburtstag { get; set; }
        Geschlecht Geschlecht { get; set; }
    }
}
