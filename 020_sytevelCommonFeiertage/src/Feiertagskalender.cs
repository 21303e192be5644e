using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using sytevel.Common.Enumerations;
using sytevel.Common.Feiertage.Abstractions;
using sytevel.Common.Feiertage.Model;
namespace sytevel.Common.Feiertage
{
    /// <summary>
    /// One calendar per federal state is built eagerly at construction, so every later call is a
    /// dictionary lookup and never builds a calendar. The one exception is GetFeiertag, which
    /// builds a fresh calendar on each call.
    /// </summary>
    public sealed class Feiertagskalender : IFeiertagskalender
    {
        private readonly ILogger<Feiertagskalender> _logger;
        /// <summary>
        /// Keyed by the state each calendar reports about itself. Only written inside the
        /// constructor, so the singleton registration can share it across callers for reading.
        /// </summary>
        private readonly IDictionary<Bundesland, IBundeslandFeiertagskalender> _feiertagsKalender = new Dictionary<Bundesland, IBundeslandFeiertagskalender>();
        public Feiertagskalender(ILogger<Feiertagskalender> logger)
        {
            // The constructor already writes trace output, so a logger must be supplied before any
            // calendar method is used.
            _logger = logger;
            foreach (IBundeslandFeiertagskalender bundeslandFeiertagskalender in new List<IBundeslandFeiertagskalender>()
            {
                new BundeslandFeiertagskalender(Bundesland.Baden_Wuerttemberg),
                new BundeslandFeiertagskalender(Bundesland.Bayern),
                new BundeslandFeiertagskalender(Bundesland.Berlin),
                new BundeslandFeiertagskalender(Bundesland.Brandenburg),
                new BundeslandFeiertagskalender(Bundesland.Bremen),
                new BundeslandFeiertagskalender(Bundesland.Hamburg),
                new BundeslandFeiertagskalender(Bundesland.Hessen),
                new BundeslandFeiertagskalender(Bundesland.Mecklenburg_Vorpommern),
                new BundeslandFeiertagskalender(Bundesland.Niedersachsen),
                new BundeslandFeiertagskalender(Bundesland.Nordrhein_Westfalen),
                new BundeslandFeiertagskalender(Bundesland.Rheinland_Pfalz),
                new BundeslandFeiertagskalender(Bundesland.Saarland),
                new BundeslandFeiertagskalender(Bundesland.Sachsen),
                new BundeslandFeiertagskalender(Bundesland.Sachsen_Anhalt),
                new BundeslandFeiertagskalender(Bundesland.Schleswig_Holstein),
                new BundeslandFeiertagskalender(Bundesland.Thueringen)
            })
            {
                // Add throws on a duplicate key, so each state may appear only once in the list
                // above.
                _feiertagsKalender.Add(bundeslandFeiertagskalender.Bundesland, bundeslandFeiertagskalender);
                _logger.LogTrace("Feiertagskalender für '{0}' registriert.", bundeslandFeiertagskalender.Bundesland);
            }
        }
        /// <summary>
        /// Liefert den kalendarischen Tag, an dem der angegebene Feiertag in dem genannten Jahr
        /// stattfindet.
        /// </summary>
        /// <param name="bundesland">Zugehöriges Bundesland</param>
        /// <param name="feiertag">Feiertags-Enumeration</param>
        /// <param name="jahr">Jahr für die geforderte Berechnung</param>
        /// <returns>Datum des Feiertags im entsprechenden Jahr</returns>
        public DateTime GetFeiertag(Bundesland bundesland, Feiertag feiertag, int jahr)
        {
            // Goes through the static method instead of the dictionary. An unknown state or a
            // holiday the state lacks ends in the InvalidOperationException thrown there.
            DateTime returnValue = BundeslandFeiertagskalender.GetFeiertag(bundesland, feiertag, jahr);
            _logger.LogTrace("Bundesland: '{0}', Feiertag: '{1}', , Jahr: '{2}', Datum: '{3}'", bundesland, feiertag, jahr, returnValue);
            return returnValue;
        }
        /// <summary>
        /// Liefert alle Feiertage eines angegebenen Jahres.
        /// </summary>
        /// <param name="bundesland">Zugehöriges Bundesland</param>
        /// <param name="jahr">Jahr für die geforderte Berechnung</param>
        /// <returns>Liste der Feiertage</returns>
        public IList<IFeiertagsInfo> GetFeiertage(Bundesland bundesland, int jahr)
        {
            // The indexer throws KeyNotFoundException for any state value not registered in the
            // constructor. The same holds for every other per-state call below.
            IList<IFeiertagsInfo> returnValue = _feiertagsKalender[bundesland].GetFeiertage(jahr);
            _logger.LogTrace("Bundesland: '{0}', Feiertage: '{1}'", bundesland, returnValue.Count);
            return returnValue;
        }
        /// <summary>
        /// Liefert den Feiertagstyp eines angegebenen Datums. Sofern das angegebene Datum kein
        /// Feiertag ist, wird 'Ohne' geliefert.
        /// </summary>
        /// <param name="bundesland">Zugehöriges Bundesland</param>
        /// <param name="datum">Datum für die geforderte Berechnung</param>
        /// <returns>Feiertagstyp des angegebenen Datums</returns>
        public Feiertagstyp GetFeiertagstyp(Bundesland bundesland, DateTime datum)
        {
            // Dates with a time part match no entry, because the comparison downstream uses full
            // DateTime equality.
            Feiertagstyp returnValue = _feiertagsKalender[bundesland].GetFeiertagstyp(datum);
            _logger.LogTrace("Bundesland: '{0}', Feiertagstyp: '{1}'", bundesland, returnValue);
            return returnValue;
        }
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
        public DateTime GetNaechsterArbeitstag(Bundesland bundesland, DateTime datum)
        {
            // Starts at datum itself, so a day that is already a working day comes back unchanged.
            // Saturday is never a working day here.
            DateTime returnValue = _feiertagsKalender[bundesland].GetNaechsterArbeitstag(datum);
            _logger.LogTrace("Bundesland: '{0}', Naechster Arbeitstag: '{1}'", bundesland, returnValue);
            return returnValue;
        }
        /// <summary>
        /// Liefert zurück, ob der übergebene kalendarische Tag ein Arbeitstag ist.
        /// </summary>
        /// <param name="bundesland">Zugehöriges Bundesland</param>
        /// <param name="datum">Datum für die geforderte Berechnung</param>
        /// <param name="isSamstagArbeitstag">Wird der Samstag als Arbeitstag gewertet? [Optional]</param>
        /// <returns><c>true</c> wenn das angegebene Datum ein Arbeitstag ist, ansonsten <c>false</c></returns>
        public bool IsArbeitstag(Bundesland bundesland, DateTime datum, bool isSamstagArbeitstag = false)
        {
            // The trace records the Saturday flag, because the same date can yield different
            // results depending on it.
            bool returnValue = _feiertagsKalender[bundesland].IsArbeitstag(datum, isSamstagArbeitstag);
            _logger.LogTrace("Bundesland: '{0}', IsArbeitstag: '{1}', IsSamstagArbeitstag: '{2}'", bundesland, returnValue, isSamstagArbeitstag);
            return returnValue;
        }
        /// <summary>
        /// Liefert zurück, ob der übergebene kalendarische Tag ein Feiertag ist.
        /// </summary>
        /// <param name="bundesland">Zugehöriges Bundesland</param>
        /// <param name="datum">Datum für die geforderte Berechnung</param>
        public bool IsFeiertag(Bundesland bundesland, DateTime datum)
        {
            // Only entries typed Feiertag count. Heiligabend and Sylvester are listed, but they
            // are not holidays by this test.
            bool returnValue = _feiertagsKalender[bundesland].IsFeiertag(datum);
            _logger.LogTrace("Bundesland: '{0}', IsFeiertag: '{1}'", bundesland, returnValue);
            return returnValue;
        }
    }
}
