/*
 * Extends IPerson with a settable short label and lookups per Standort: a nullable standard
 * interval, and appointments returned as a sequence of separately composable queries.
 */
using sytevel.Common.Core.Daten;
using sytevel.Common.SYREVAN.Daten.Terminplanung;
using System.Collections.Generic;
using System.Linq;

namespace sytevel.Common.SYREVAN.Daten.Stammdaten
{
    public interface IMitarbeiter : IPerson
    {
        string Kurzbezeichnung { get; set; }

        int? GetStandardtakt(string standort);
        IEnumerable<IQueryable<ITermin>> GetTermine(string standort);
        IEnumerable<IQueryable<ITermin>> GetSonderzeichenTermine(string standort);
    }
}
