using System;
using System.Linq;
using System.Collections.Generic;
using sytevel.Common.Enumerations;
using sytevel.Common.Extensions;
using sytevel.Common.Feiertage.Abstractions;

namespace sytevel.Common.Feiertage.Model
{
    internal sealed partial class BundeslandFeiertagskalender : IBundeslandFeiertagskalender
    {
        /// <summary>
        /// Holds only the state. Every date is computed fresh on each call, nothing is cached.
        /// </summary>
        public BundeslandFeiertagskalender(Bundesland bundesland)
        {
            Bundesland = bundesland;
        }
        public Bundesland Bundesland { get; }

        #region Feiertagsberechnung

        private static DateTime Neujahr(int jahr) => new DateTime(jahr, 1, 1);
        private static DateTime HeiligeDreiKoenige(int jahr) => new DateTime(jahr, 1, 6);
        /// <summary>
        /// The movable feasts are offsets from Easter Sunday. For 2024 (Easter 31 March),
        /// Karfreitag falls on 29 March, Ostermontag on 1 April, Christi Himmelfahrt (+39) on 9
        /// May, Pfingstmontag (+50) on 20 May and Fronleinchnam (+60) on 30 May.
        /// </summary>
        private static DateTime Karfreitag(int jahr) => GetOstern(jahr).AddDays(-2);
        private static DateTime Ostermontag(int jahr) => GetOstern(jahr).AddDays(1);
        private static DateTime TagDerArbeit(int jahr) => new DateTime(jahr, 5, 1);
        private static DateTime ChristiHimmelfahrt(int jahr) => GetOstern(jahr).AddDays(39);
        private static DateTime Pfingstmontag(int jahr) => GetOstern(jahr).AddDays(50);
        private static DateTime Fronleinchnam(int jahr) => GetOstern(jahr).AddDays(60);
        private static DateTime MariaeHimmelfahrt(int jahr) => new DateTime(jahr, 8, 15);
        /// <summary>
        /// Membership test against a one-element array, so only Saarland gets this day. Adding a
        /// state means adding it to the array.
        /// </summary>
        private bool HasMariaeHimmelfahrt => Array.IndexOf(new Bundesland[] { Bundesland.Saarland }, Bundesland) > -1;
        private static DateTime TagDerDeutschenEinheit(int jahr) => new DateTime(jahr, 10, 3);
        private static DateTime Reformationstag(int jahr) => new DateTime(jahr, 10, 31);
        private static DateTime InternationalerFrauentag(int jahr) => new DateTime(jahr, 3, 8);
        private bool HasInternationalerFrauentag => Array.IndexOf(new Bundesland[] { Bundesland.Berlin, Bundesland.Mecklenburg_Vorpommern }, Bundesland) > -1;
        private static DateTime Weltkindertag(int jahr) => new DateTime(jahr, 9, 20);
        private bool HasWeltkindertag => Array.IndexOf(new Bundesland[] { Bundesland.Thueringen }, Bundesland) > -1;
        private static DateTime Allerheiligen(int jahr) => new DateTime(jahr, 11, 1);
        /// <summary>
        /// Works back from 24 December. When that day is a Sunday: 2023-12-24 minus 21 is 3 Dec,
        /// plus 3 is 6 Dec, minus 14 is 22 Nov.
        /// </summary>
        private static DateTime BussUndBettag(int jahr)
        {
            DateTime datum = HeiligAbend(jahr);
            DateTime tmp;
            // The Sunday case skips BeginOfWeek and subtracts a fixed 21 days.
            if (datum.DayOfWeek == DayOfWeek.Sunday)
                tmp = datum.AddDays(-21);
            else
                tmp = datum.BeginOfWeek().AddDays(-22);

            return tmp.AddDays(3).AddDays(-14);
        }
        private bool HasBussUndBettag => Array.IndexOf(new Bundesland[] { Bundesland.Sachsen }, Bundesland) > -1;
        private static DateTime HeiligAbend(int jahr) => new DateTime(jahr, 12, 24);
        private static DateTime ErsterWeihnachtsfeiertag(int jahr) => new DateTime(jahr, 12, 25);
        private static DateTime ZweiterWeihnachtsfeiertag(int jahr) => new DateTime(jahr, 12, 26);
        private static DateTime Sylvester(int jahr) => new DateTime(jahr, 12, 31);

        #endregion
        /// <summary>
        /// Liefert zurück, ob der übergebene kalendarische Tag ein Feiertag ist.
        /// </summary>
        /// <param name="datum">Datum für die geforderte Berechnung</param>
        public bool IsFeiertag(DateTime datum)
        {
            // DateTime equality compares ticks, so datum must be midnight to match a listed
            // holiday. The whole year list is rebuilt on every call.
            return GetFeiertage(datum.Year).Any(f => f.Datum == datum && f.Feiertagstyp == Feiertagstyp.Feiertag);
        }
        /// <summary>
        /// Liefert zurück, ob der übergebene kalendarische Tag ein Arbeitstag ist.
        /// </summary>
        /// <param name="datum">Datum für die geforderte Berechnung</param>
        /// <param name="isSamstagArbeitstag">Wird der Samstag als Arbeitstag gewertet? [Optional]</param>
        /// <returns><c>true</c> wenn das angegebene Datum ein Arbeitstag ist, ansonsten <c>false</c></returns>
        public bool IsArbeitstag(DateTime datum, bool isSamstagArbeitstag = false)
        {
            // With Saturday allowed, any non-holiday that is not a Sunday counts. Otherwise the
            // next line also excludes Saturday.
            if (isSamstagArbeitstag && !IsFeiertag(datum) && datum.DayOfWeek != DayOfWeek.Sunday) return true;
            if (!IsFeiertag(datum) && (datum.DayOfWeek != DayOfWeek.Saturday && datum.DayOfWeek != DayOfWeek.Sunday)) return true;
            return false;
        }
        /// <summary>
        /// Liefert den Feiertagstyp eines angegebenen Datums. Sofern das angegebene Datum kein
        /// Feiertag ist, wird 'Ohne' geliefert.
        /// </summary>
        /// <param name="datum">Datum für die geforderte Berechnung</param>
        /// <returns>Feiertagstyp des angegebenen Datums</returns>
        public Feiertagstyp GetFeiertagstyp(DateTime datum)
        {
            // With no entry for the date, FirstOrDefault yields default(Feiertagstyp). A listed
            // non-holiday such as Heiligabend returns its own type, Ohne.
            return GetFeiertage(datum.Year).Where(f => f.Datum == datum).Select(f => f.Feiertagstyp).FirstOrDefault();
        }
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
        public DateTime GetNaechsterArbeitstag(DateTime datum)
        {
            while (!IsArbeitstag(datum)) datum = datum.AddDays(1);
            return datum;
        }
        /// <summary>
        /// Liefert den kalendarischen Tag, an dem der angegebene Feiertag in dem genannten Jahr
        /// stattfindet.
        /// </summary>
        /// <param name="bundesland">Zugehöriges Bundesland</param>
        /// <param name="feiertag">Feiertags-Enumeration</param>
        /// <param name="jahr">Jahr für die geforderte Berechnung</param>
        /// <returns>Datum des Feiertags im entsprechenden Jahr</returns>
        public static DateTime GetFeiertag(Bundesland bundesland, Feiertag feiertag, int jahr)
        {
            // A throwaway instance, because this method is static and the state arrives as a
            // parameter.
            BundeslandFeiertagskalender bundeslandFeiertagskalender = new BundeslandFeiertagskalender(bundesland);
            DateTime returnValue = bundeslandFeiertagskalender.GetFeiertage(jahr).Where(f => f.Feiertag == feiertag).Select(f => f.Datum).FirstOrDefault();
            // default(DateTime) serves as the "not found" marker. Year 1, 1 January would be
            // indistinguishable from a missing holiday.
            if (returnValue == default(DateTime))
                throw new InvalidOperationException($"Der Feiertag '{feiertag.GetEnumCaption()}' existiert nicht im Bundesland '{bundesland.GetEnumCaption()}'.");
            return returnValue;
        }
        /// <summary>
        /// Liefert alle Feiertage eines angegebenen Jahres.
        /// </summary>
        /// <param name="jahr">Jahr für die geforderte Berechnung</param>
        /// <returns>Liste der Feiertage</returns>
        public IList<IFeiertagsInfo> GetFeiertage(int jahr)
        {
            // Built in calendar order, but callers should not rely on the order. Entries typed
            // Ohne are included alongside the real holidays.
            IList<IFeiertagsInfo> returnValue = new List<IFeiertagsInfo>();
            returnValue.Add(new FeiertagsInfo(Bundesland, Neujahr(jahr), Feiertag.Neujahrstag, Feiertagstyp.Feiertag));
            if (HasHeiligeDreiKoenige) returnValue.Add(new FeiertagsInfo(Bundesland, HeiligeDreiKoenige(jahr), Feiertag.Heilige_Drei_Koenige, Feiertagstyp.Feiertag));
            returnValue.Add(new FeiertagsInfo(Bundesland, Karfreitag(jahr), Feiertag.Karfreitag, Feiertagstyp.Feiertag));
            returnValue.Add(new FeiertagsInfo(Bundesland, Ostermontag(jahr), Feiertag.Ostermontag, Feiertagstyp.Feiertag));
            returnValue.Add(new FeiertagsInfo(Bundesland, TagDerArbeit(jahr), Feiertag.Tag_der_Arbeit, Feiertagstyp.Feiertag));
            returnValue.Add(new FeiertagsInfo(Bundesland, ChristiHimmelfahrt(jahr), Feiertag.Christi_Himmelfahrt, Feiertagstyp.Feiertag));
            returnValue.Add(new FeiertagsInfo(Bundesland, Pfingstmontag(jahr), Feiertag.Pfingstmontag, Feiertagstyp.Feiertag));
            if (HasFronleinchnam) returnValue.Add(new FeiertagsInfo(Bundesland, Fronleinchnam(jahr), Feiertag.Fronleichnam, Feiertagstyp.Feiertag));
            if (HasMariaeHimmelfahrt) returnValue.Add(new FeiertagsInfo(Bundesland, MariaeHimmelfahrt(jahr), Feiertag.Mariae_Himmelfahrt, Feiertagstyp.Feiertag));
            returnValue.Add(new FeiertagsInfo(Bundesland, TagDerDeutschenEinheit(jahr), Feiertag.Tag_der_Deutschen_Einheit, Feiertagstyp.Feiertag));
            if (HasReformationstag) returnValue.Add(new FeiertagsInfo(Bundesland, Reformationstag(jahr), Feiertag.Reformationstag, Feiertagstyp.Feiertag));
            if (HasInternationalerFrauentag && jahr >= (Bundesland == Bundesland.Berlin ? 2019 : 2023)) returnValue.Add(new FeiertagsInfo(Bundesland, InternationalerFrauentag(jahr), Feiertag.Internationaler_Frauentag, Feiertagstyp.Feiertag));
            if (HasWeltkindertag) returnValue.Add(new FeiertagsInfo(Bundesland, Weltkindertag(jahr), Feiertag.Weltkindertag, Feiertagstyp.Feiertag));
            if (HasAllerheiligen) returnValue.Add(new FeiertagsInfo(Bundesland, Allerheiligen(jahr), Feiertag.Allerheiligen, Feiertagstyp.Feiertag));
            if (HasBussUndBettag) returnValue.Add(new FeiertagsInfo(Bundesland, BussUndBettag(jahr), Feiertag.Buss_und_Bettag, Feiertagstyp.Feiertag));
            returnValue.Add(new FeiertagsInfo(Bundesland, HeiligAbend(jahr), Feiertag.Heilig_Abend, Feiertagstyp.Ohne));
            returnValue.Add(new FeiertagsInfo(Bundesland, ErsterWeihnachtsfeiertag(jahr), Feiertag.Erster_Weihnachtsfeiertag, Feiertagstyp.Feiertag));
            returnValue.Add(new FeiertagsInfo(Bundesland, ZweiterWeihnachtsfeiertag(jahr), Feiertag.Zweiter_Weihnachtsfeiertag, Feiertagstyp.Feiertag));
            returnValue.Add(new FeiertagsInfo(Bundesland, Sylvester(jahr), Feiertag.Sylvester, Feiertagstyp.Ohne));
            return returnValue;
        }
        /// <summary>
        /// Eine Datum des Ostersonntags in einem Jahr
        /// </summary>
        private static DateTime GetOstern(int jahr)
        {
            // Mit der 'Oster-Formel' werden Tag und Monat für
            // den jeweilgen Ostersonntag errechnet
            // Quelle: http://www.online-rechner.ws  [besucht am 02.03.2014]
            int i = jahr % 19;
            // Worked example for 2024: i=10, jahrhundert=20, d=4, korrigiert=4, j=1, differenz=3,
            // so tag=31 and monat=3, giving Easter Sunday on 31 March 2024.
            int jahrhundert = jahr / 100;
            int d = (jahrhundert - jahrhundert / 4 - (8 * jahrhundert + 13) / 25 + 19 * i + 15) % 30;
            // Integer division is essential throughout. Terms like d/28 and 29/(d+1) are 0 or 1
            // switches, not fractions.
            int korrigiert = d - (d / 28) * (1 - (d / 28) * (29 / (d + 1)) * ((21 - i) / 11));
            int j = (jahr + (jahr / 4) + korrigiert + 2 - jahrhundert + (jahrhundert / 4)) % 7;
            int differenz = korrigiert - j;
            int tag = 1 + ((differenz + 27 + ((differenz + 6) / 40)) % 31);
            // monat is 3 or 4. tag wraps modulo 31, so it stays in range for April as well.
            int monat = 3 + ((differenz + 26) / 30);
            return new DateTime(jahr, monat, tag);
        }
    }
}
