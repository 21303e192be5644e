/*
 * Extends IPerson with a read-only Registernummer and settable Kostentraeger and Versicherten
 * fields, and returns a patient's appointments for a Standort as a sequence of queries.
 */
using sytevel.Common.SYREVAN.Daten.Terminplanung;
using System.Collections.Generic;
using System.Linq;

namespace sytevel.Common.SYREVAN.Daten.Stammdaten
{
    public interface IPatient : IPerson
    {
        string Registernummer { get; }
        string Kostentraegerkennung { get; set; }
        string Versichertennummer { get; set; }
        string Versichertenstatus { get; set; }

        IEnumerable<IQueryable<ITermin>> GetTermine(string standort);
    }
}
