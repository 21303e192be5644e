using System;
using System.Collections.Generic;
using sytevel.Common.Enumerations;
namespace sytevel.Common.Feiertage.Abstractions
{
    /// <summary>
    /// Definiert ein Verhalten für die Berechnung der gängigen Feiertage
    /// in der Bundesrepublik Deutschland
    /// </summary>
    public interface IFeiertagskalender
    {
        /// <summary>
        /// Liefert zurück, ob der übergebene kalendarische Tag ein Feiertag ist.
        /// </summary>
        /// <param name="bundesland">Zugehöriges Bundesland</param>
        /// <param name="datum">Datum für die geforderte Berechnung</param>
        bool IsFeiertag(Bundesland bundesland, DateTime datum);
        /// <summary>
        /// Liefert zurück, ob der übergebene kalendarische Tag ein Arbeitstag ist.
        /// </summary>
        /// <param name="bundesland">Zugehöriges Bundesland</param>
        /// <param name="datum">Datum für die geforderte Berechnung</param>
        /// <param name="isSamstagArbeitstag">Wird der Samstag als Arbeitstag gewertet? [Optional]</param>
        /// <returns><c>true</c> wenn das angegebene Datum ein Arbeitstag ist, ansonsten <c>false</c></returns>
        bool IsArbeitstag(Bundesland bundesland, DateTime datum, bool isSamstagArbeitstag = false);
        /// <summary>
        /// Liefert alle Feiertage eines angegebenen Jahres.
        /// </summary>
        /// <param name="bundesland">Zugehöriges Bundesland</param>
        /// <param name="jahr">Jahr für die geforderte Berechnung</param>
        /// <returns>Liste der Feiertage</returns>
        IList<IFeiertagsInfo> GetFeiertage(Bundesland bundesland, int jahr);
        /// <summary>
        /// Liefert den kalendarischen Tag, an dem der angegebene Feiertag in dem genannten Jahr
        /// stattfindet.
        /// </summary>
        /// <param name="bundesland">Zugehöriges Bundesland</param>
        /// <param name="feiertag">Feiertags-Enumeration</param>
        /// <param name="jahr">Jahr für die geforderte Berechnung</param>
        /// <returns>Datum des Feiertags im entsprechenden Jahr</returns>
        DateTime GetFeiertag(Bundesland bundesland, Feiertag feiertag, int jahr);
        /// <summary>
        /// Liefert den Feiertagstyp eines angegebenen Datums. Sofern das angegebene Datum kein
        /// Feiertag ist, wird 'Ohne' geliefert.
        /// </summary>
        /// <param name="bundesland">Zugehöriges Bundesland</param>
        /// <param name="datum">Datum für die geforderte Berechnung</param>
        /// <returns>Feiertagstyp des angegebenen Datums</returns>
        Feiertagstyp GetFeiertagstyp(Bundesland bundesland, DateTime datum);
        /// <summary>
        /// Liefert den kalendarischen Tag, an dem nach dem als Parameter mitgelieferten
        /// Datum der nächste Arbeitstag ist.
        /// Sofern kein Feiertag gefunden wird, wird der angegebene Tag zurückgeliefert.
        /// Der Sonntag wird bei dieser Berechnung immer als Sonntag behandelt. Am Sonntag
        /// wird NIE gearbeitet.
        /// Der Samstag wird bei dieser Berechnung als Samstag berücksichtigt.
        /// </summary>
        /// <param name="bundesland">Zugehöriges Bundesland</param>
        /// <param name="datum">Datum für die geforderte Berechnung</param>
        /// <returns>Kalendarischer Tag des nächsten Arbeitstags</returns>
        DateTime GetNaechsterArbeitstag(Bundesland bundesland, DateTime datum);
    }
}
