using System;
using System.Collections.Generic;
using sytevel.Common.Enumerations;
namespace sytevel.Common.Feiertage.Abstractions
{
    /// <summary>
    /// Feiertags-Interface für ein angegebenes Bundesland
    /// 
    /// Quellinformation:
    /// http://de.wikipedia.org/wiki/Feiertage_in_Deutschland
    /// Implementierten Feiertages
    /// </summary>
    interface IBundeslandFeiertagskalender
    {
        /// <summary>
        /// Liefert den Bundesstaat, für den die Berechnungen angestellt wurden.
        /// </summary>
        Bundesland Bundesland { get; }
        /// <summary>
        /// Liefert zurück, ob der übergebene kalendarische Tag ein Feiertag ist.
        /// </summary>
        /// <param name="datum">Datum für die geforderte Berechnung</param>
        bool IsFeiertag(DateTime datum);
        /// <summary>
        /// Liefert zurück, ob der übergebene kalendarische Tag ein Arbeitstag ist.
        /// </summary>
        /// <param name="datum">Datum für die geforderte Berechnung</param>
        /// <param name="isSamstagArbeitstag">Wird der Samstag als Arbeitstag gewertet? [Optional]</param>
        /// <returns><c>true</c> wenn das angegebene Datum ein Arbeitstag ist, ansonsten <c>false</c></returns>
        bool IsArbeitstag(DateTime datum, bool isSamstagArbeitstag = false);
        /// <summary>
        /// Liefert alle Feiertage eines angegebenen Jahres.
        /// </summary>
        /// <param name="jahr">Jahr für die geforderte Berechnung</param>
        /// <returns>Liste der Feiertage</returns>
        IList<IFeiertagsInfo> GetFeiertage(int jahr);
        /// <summary>
        /// Liefert den Feiertagstyp eines angegebenen Datums. Sofern das angegebene Datum kein
        /// Feiertag ist, wird 'Ohne' geliefert.
        /// </summary>
        /// <param name="datum">Datum für die geforderte Berechnung</param>
        /// <returns>Feiertagstyp des angegebenen Datums</returns>
        Feiertagstyp GetFeiertagstyp(DateTime datum);
        /// <summary>
        /// Liefert den kalendarischen Tag, an dem nach dem als Parameter mitgelieferten
        /// Datum der nächste Arbeitstag ist.
        /// Sofern kein Feiertag gefunden wird, wird der angegebene Tag zurückgeliefert.
        /// Der Sonntag wird bei dieser Berechnung immer als Sonntag behandelt. Am Sonntag
        /// wird NIE gearbeitet.
        /// Der Samstag wird bei dieser Berechnung als Samstag berücksichtigt.
        /// </summary>
        /// <param name="datum">Datum für die geforderte Berechnung</param>
        /// <returns>Kalendarischer Tag des nächsten Arbeitstags</returns>
        DateTime GetNaechsterArbeitstag(DateTime datum);
    }
}
