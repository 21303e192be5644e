/*
 * Describes a location entity with a settable short label, read-only working-time bounds and
 * working days, and the Mitarbeiter it lists.
 */
using sytevel.Common.Core.Daten;
using sytevel.Common.SYREVAN.Daten.Terminplanung;
using System.Collections.Generic;

namespace sytevel.Common.SYREVAN.Daten.Stammdaten
{
    public interface IStandort : IEntity
    {
        string Kurzbezeichnung { get; set; }
        int ArbeitszeitBeginn { get; }
        int ArbeitszeitEnde { get; }
        string Arbeitstage { get; }

        IEnumerable<IMitarbeiter> Mitarbeiter { get; }
    }
}
