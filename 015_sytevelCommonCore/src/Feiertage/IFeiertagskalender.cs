using System;
using System.Collections.Generic;

using sytevel.Common.Core.Feiertage.Enumerations;

namespace sytevel.Common.Core.Feiertage
{
    /// <summary>
    /// Holiday and workday queries for a single federal state.
    /// </summary>
    public interface IFeiertagskalender
    {
        /// <summary>
        /// Prüft ob an diesem Tag ein (ganzer) Feiertag ist.
        /// </summary>
        bool IsFeiertag(DateTime datum);

        /// <summary>
        /// Prüft ob der Tag ein Tag innerhalb der Woche ist und somit ein Arbeitstag sein kann.
        /// </summary>
        bool IsArbeitstag(DateTime datum, bool isSamstagArbeitstag = false);

        /// <summary>
        /// Liefert eine Liste aller Feier- und halber Feiertage eines Bundeslandes in diesem Jahr.
        /// </summary>
        IList<IFeiertagsInfo> GetFeiertage(int jahr);

        /// <summary>
        /// Hier wird an diesem Tag gepüft ob es sich um einen Feierteag, halben Feiertag oder nichts handelt.
        /// </summary>
        /// <param name="datum">Das Datum an denen der Tag betrachtet wird</param>
        /// <returns>Gibt je nach Tag die Enum von Feiertagstyp zurück entweder Halbe/Volle Feiertag oder nichts.</returns>
        Feiertagstyp GetFeiertagstyp(DateTime datum);

        /// <summary>
        /// Sucht den nächsten Arbeitstag, d.h. einen Tag, der weder Feiertag noch Wochenende ist.
        /// </summary>
        /// <param name="date">Das Datum, ab dem gesucht wird.</param>
        /// <returns>Den nächsten Arbeitstag. Das kann das eingegebene Datum sein, falls dieses ein Arbeitstag ist.</returns>
        DateTime GetNaechsterArbeitstag(DateTime date);
    }
}
