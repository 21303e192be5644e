/*
 * Lists the public holidays of one German state for a year and answers date questions from that
 * list. GetFeiertage adds the dates kept for every state, adds the state-specific ones when the
 * matching Has… membership test passes, and derives the movable feasts from the Easter Sunday
 * computed by GetOstern. IsFeiertag and GetFeiertagstyp rebuild that list for the date's year on
 * each call. IsArbeitstag combines IsFeiertag with weekday checks, and GetNaechsterArbeitstag
 * steps forward one day at a time through IsArbeitstag. The static GetFeiertag does the same
 * lookup through a temporary instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using sytevel.Common.Attributes;
using sytevel.Common.Core.Feiertage.Enumerations;
using sytevel.Common.Extensions;

namespace sytevel.Common.Core.Feiertage
{
    public sealed class Feiertagskalender : IFeiertagskalender
    {
        /// <summary>
        /// The state cannot change after construction, so every list this instance builds is for
        /// that one state.
        /// </summary>
        public Feiertagskalender(Bundesland bundesland)
        {
            Bundesland = bundesland;
        }

        public Enumerations.Bundesland Bundesland { get; private set; }

        private static DateTime Neujahr(int jahr) =>
            new DateTime(jahr, 1, 1);

        private static DateTime HeiligeDreiKoenige(int jahr) =>
            new DateTime(jahr, 1, 6);

        /// <summary>
        /// Membership test: Array.IndexOf returns -1 when the state is not in the array, so None
        /// and unlisted states yield false. The same pattern backs each Has… property below.
        /// </summary>
        private bool HasHeiligeDreiKoenige =>
           Array.IndexOf(new[] { Bundesland.Baden_Wuerttemberg, Bundesland.Bayern, Bundesland.Sachsen_Anhalt }, Bundesland) > -1;

        /// <summary>
        /// Movable feasts are offsets from Easter Sunday. For 2024, with Easter on 31 March, Good
        /// Friday is 29 March and Easter Monday is 1 April.
        /// </summary>
        private static DateTime Karfreitag(int jahr) =>
            GetOstern(jahr).AddDays(-2);

        private static DateTime Ostermontag(int jahr) =>
            GetOstern(jahr).AddDays(1);

        private static DateTime TagDerArbeit(int jahr) =>
            new DateTime(jahr, 5, 1);

        /// <summary>
        /// Falls 39 days after Easter, which is 9 May for 2024. Pentecost Monday (+50) is then 20
        /// May and Corpus Christi (+60) is 30 May.
        /// </summary>
        private static DateTime ChristiHimmelfahrt(int jahr) =>
           GetOstern(jahr).AddDays(39);

        private static DateTime Pfingstmontag(int jahr) =>
            GetOstern(jahr).AddDays(50);

        private static DateTime Fronleinchnam(int jahr) =>
            GetOstern(jahr).AddDays(60);

        private bool HasFronleinchnam =>
            Array.IndexOf(new[] { Bundesland.Baden_Wuerttemberg, Bundesland.Bayern, Bundesland.Hessen, Bundesland.Nordrhein_Westfalen,
                Bundesland.Rheinland_Pfalz, Bundesland.Saarland }, Bundesland) > -1;

        private static DateTime MariaeHimmelfahrt(int jahr) =>
            new DateTime(jahr, 8, 15);

        private bool HasMariaeHimmelfahrt =>
            Array.IndexOf(new[] { Bundesland.Saarland }, Bundesland) > -1;

        private static DateTime TagDerDeutschenEinheit(int jahr) =>
            new DateTime(jahr, 10, 3);

        private static DateTime Reformationstag(int jahr) =>
            new DateTime(jahr, 10, 31);

        private bool HasReformationstag =>
            Array.IndexOf(new[] { Bundesland.Brandenburg, Bundesland.Mecklenburg_Vorpommern, Bundesland.Sachsen, Bundesland.Sachsen_Anhalt,
                    Bundesland.Thueringen, Bundesland.Niedersachsen, Bundesland.Schleswig_Holstein, Bundesland.Hamburg,
                    Bundesland.Bremen }, Bundesland) > -1;

        private static DateTime InternationalerFrauentag(int jahr) =>
             new DateTime(jahr, 3, 8);

        private bool HasInternationalerFrauentag =>
            Array.IndexOf(new[] { Bundesland.Berlin, Bundesland.Mecklenburg_Vorpommern }, Bundesland) > -1;

        private static DateTime Weltkindertag(int jahr) =>
            new DateTime(jahr, 9, 20);

        private bool HasWeltkindertag =>
            Array.IndexOf(new[] { Bundesland.Thueringen }, Bundesland) > -1;

        private static DateTime Allerheiligen(int jahr) =>
            new DateTime(jahr, 11, 1);

        private bool HasAllerheiligen =>
            Array.IndexOf(new[] { Bundesland.Baden_Wuerttemberg, Bundesland.Bayern, Bundesland.Nordrhein_Westfalen,
                    Bundesland.Rheinland_Pfalz, Bundesland.Saarland }, Bundesland) > -1;

        /// <summary>
        /// Gets the Wednesday eleven days before the first Advent Sunday. In 2023 Christmas Eve is
        /// a Sunday, so first Advent is 24 - 21 = 3 December, and 3 + 3 - 14 gives 22 November. The
        /// other branch steps back 22 days from the week start returned by BeginOfWeek.
        /// </summary>
        private static DateTime BussUndBettag(int jahr)
        {
            DateTime heiligAbend = HeiligAbend(jahr);

            DateTime ersterAdvent = heiligAbend.DayOfWeek == DayOfWeek.Sunday
                ? heiligAbend.AddDays(-21)
                : heiligAbend.BeginOfWeek().AddDays(-22);

            return ersterAdvent.AddDays(3).AddDays(-14);
        }

        private bool HasBussUndBettag =>
            Array.IndexOf(new[] { Bundesland.Sachsen }, Bundesland) > -1;

        private static DateTime HeiligAbend(int jahr) =>
            new DateTime(jahr, 12, 24);

        private static DateTime ErsterWeihnachtsfeiertag(int jahr) =>
            new DateTime(jahr, 12, 25);

        private static DateTime ZweiterWeihnachtsfeiertag(int jahr) =>
            new DateTime(jahr, 12, 26);

        private static DateTime Sylvester(int jahr) =>
            new DateTime(jahr, 12, 31);

        /// <summary>
        /// Only full holidays count, so Christmas Eve and New Year's Eve, which are half holidays,
        /// return false. Matching is exact DateTime equality against the midnight dates in the
        /// list, so a datum that carries a time of day matches nothing.
        /// </summary>
        public bool IsFeiertag(DateTime datum) =>
            GetFeiertage(datum.Year).Any(f => f.Datum == datum && f.Feiertagstyp == Feiertagstyp.Feiertag);

        /// <summary>
        /// Saturday counts only when isSamstagArbeitstag is true, and Sunday and full holidays
        /// never count. If the first branch fails, the second branch repeats the holiday check and
        /// excludes Saturday, so it still yields false for a Sunday or a holiday.
        /// </summary>
        public bool IsArbeitstag(DateTime datum, bool isSamstagArbeitstag = false)
        {
            var arbeitstag = false;

            if (isSamstagArbeitstag &&
                !IsFeiertag(datum) &&
                datum.DayOfWeek != DayOfWeek.Sunday)
                arbeitstag = true;
            else if (!IsFeiertag(datum) &&
                     datum.DayOfWeek != DayOfWeek.Saturday &&
                     datum.DayOfWeek != DayOfWeek.Sunday)
                arbeitstag = true;

            return arbeitstag;
        }

        /// <summary>
        /// Returns the type of the first list entry on that date, or the enum's default value when
        /// the date is no holiday.
        /// </summary>
        public Feiertagstyp GetFeiertagstyp(DateTime datum) =>
            GetFeiertage(datum.Year).Where(f => f.Datum == datum).Select(f => f.Feiertagstyp).FirstOrDefault();

        /// <summary>
        /// Sucht den nächsten Arbeitstag ab dem angegebenen Datum. Ist das Datum selbst ein Arbeitstag, wird es zurückgegeben.
        /// </summary>
        public DateTime GetNaechsterArbeitstag(DateTime datum)
        {
            // Uses the default, so Saturday is skipped. Each step rebuilds the year's list, and
            // the loop stops at the first weekday that is not a full holiday. For example,
            // Saturday 1 June 2024 moves to Monday 3 June.
            while (!IsArbeitstag(datum))
            {
                datum = datum.AddDays(1);
            }

            return datum;
        }

        /// <summary>
        /// Builds a throwaway calendar for the given state and returns the date of the first entry
        /// whose Feiertag matches.
        /// </summary>
        public static DateTime GetFeiertag(Bundesland bundesland, Feiertag feiertag, int jahr)
        {
            var tmpKalender = new Feiertagskalender(bundesland);

            var result = (from f in tmpKalender.GetFeiertage(jahr)
                          where f.Feiertag == feiertag
                          select f.Datum).FirstOrDefault();
           
            ExceptionFactory.ThrowIf(false, "Der Feiertag '{0}' existiert nicht im Bundesland '{1}'.", feiertag.GetEnumCaption(), bundesland.GetEnumCaption());

            return result;
        }

        /// <summary>
        /// Builds a fresh list on every call. The entries are added in a fixed order that is not
        /// strictly by date; for example, Frauentag (8 March) is added after Reformationstag.
        /// </summary>
        public IList<IFeiertagsInfo> GetFeiertage(int jahr)
        {
            var list = new List<IFeiertagsInfo>();

            // Feiertage bundesweit
            list.Add(new FeiertagsInfo(Bundesland, Neujahr(jahr), Feiertag.Neujahrstag, Feiertagstyp.Feiertag));
            if (HasHeiligeDreiKoenige)
                list.Add(new FeiertagsInfo(Bundesland, HeiligeDreiKoenige(jahr), Feiertag.Heilige_Drei_Koenige, Feiertagstyp.Feiertag));

            // abhängige Feiertage
            list.Add(new FeiertagsInfo(Bundesland, Karfreitag(jahr), Feiertag.Karfreitag, Feiertagstyp.Feiertag));
            list.Add(new FeiertagsInfo(Bundesland, Ostermontag(jahr), Feiertag.Ostermontag, Feiertagstyp.Feiertag));
            list.Add(new FeiertagsInfo(Bundesland, TagDerArbeit(jahr), Feiertag.Tag_der_Arbeit, Feiertagstyp.Feiertag));
            list.Add(new FeiertagsInfo(Bundesland, ChristiHimmelfahrt(jahr), Feiertag.Christi_Himmelfahrt, Feiertagstyp.Feiertag));
            list.Add(new FeiertagsInfo(Bundesland, Pfingstmontag(jahr), Feiertag.Pfingstmontag, Feiertagstyp.Feiertag));
            if (HasFronleinchnam)
                list.Add(new FeiertagsInfo(Bundesland, Fronleinchnam(jahr), Feiertag.Fronleichnam, Feiertagstyp.Feiertag));
            if (HasMariaeHimmelfahrt)
                list.Add(new FeiertagsInfo(Bundesland, MariaeHimmelfahrt(jahr), Feiertag.Mariae_Himmelfahrt, Feiertagstyp.Feiertag));
            list.Add(new FeiertagsInfo(Bundesland, TagDerDeutschenEinheit(jahr), Feiertag.Tag_der_Deutschen_Einheit, Feiertagstyp.Feiertag));
            if (HasReformationstag)
                list.Add(new FeiertagsInfo(Bundesland, Reformationstag(jahr), Feiertag.Reformationstag, Feiertagstyp.Feiertag));
            // Frauentag applies to Berlin from 2019 and to Mecklenburg-Vorpommern from 2023, and
            // earlier years omit it.
            if (HasInternationalerFrauentag && jahr >= (Bundesland == Bundesland.Berlin ? 2019 : 2023))
                list.Add(new FeiertagsInfo(Bundesland, InternationalerFrauentag(jahr), Feiertag.Internationaler_Frauentag, Feiertagstyp.Feiertag));
            if (HasWeltkindertag)
                list.Add(new FeiertagsInfo(Bundesland, Weltkindertag(jahr), Feiertag.Weltkindertag, Feiertagstyp.Feiertag));
            if (HasAllerheiligen)
                list.Add(new FeiertagsInfo(Bundesland, Allerheiligen(jahr), Feiertag.Allerheiligen, Feiertagstyp.Feiertag));
            if (HasBussUndBettag)
                list.Add(new FeiertagsInfo(Bundesland, BussUndBettag(jahr), Feiertag.Buss_und_Bettag, Feiertagstyp.Feiertag));
            // Christmas Eve and New Year's Eve are marked Halber_Feiertag. IsFeiertag ignores
            // them, while GetFeiertagstyp reports them.
            list.Add(new FeiertagsInfo(Bundesland, HeiligAbend(jahr), Feiertag.Heilig_Abend, Feiertagstyp.Halber_Feiertag));
            list.Add(new FeiertagsInfo(Bundesland, ErsterWeihnachtsfeiertag(jahr), Feiertag.Erster_Weihnachtsfeiertag, Feiertagstyp.Feiertag));
            list.Add(new FeiertagsInfo(Bundesland, ZweiterWeihnachtsfeiertag(jahr), Feiertag.Zweiter_Weihnachtsfeiertag, Feiertagstyp.Feiertag));
            list.Add(new FeiertagsInfo(Bundesland, Sylvester(jahr), Feiertag.Sylvester, Feiertagstyp.Halber_Feiertag));

            return list;
        }

        /// <summary>
        /// Berechnung des Osterdatums im gregorianischen Kalender
        /// </summary>
        /// <param name="jahr">Jahr, für das das Osterdatum berechnet werden soll</param>
        /// <returns>Das Datum des Ostersonntags</returns>
        private static DateTime GetOstern(int jahr)
        {
            // Computes Easter Sunday arithmetically with integer division. For 2024: zyklus 10,
            // jahrhundert 20, epakte (20 - 5 - 6 + 190 + 15) % 30 = 4, vollmond 4, wochentag 2521
            // % 7 = 1, abstand 3.
            int zyklus = jahr % 19;
            int jahrhundert = jahr / 100;
            int epakte = (jahrhundert - jahrhundert / 4 - (8 * jahrhundert + 13) / 25 + 19 * zyklus + 15) % 30;
            // The correction subtracts at most 1, and only when epakte is 28 or 29. For any epakte
            // below 28, vollmond equals epakte.
            int vollmond = epakte - epakte / 28 * (1 - epakte / 28 * (29 / (epakte + 1)) * ((21 - zyklus) / 11));
            int wochentag = (jahr + jahr / 4 + vollmond + 2 - jahrhundert + jahrhundert / 4) % 7;
            int abstand = vollmond - wochentag;
            // Continuing 2024: tag = 1 + 30 % 31 = 31 and monat = 3 + 29 / 30 = 3, giving 31
            // March. Once abstand + 26 reaches 30, monat becomes 4 and the modulo wraps tag back
            // to the start of April.
            int tag = 1 + (abstand + 27 + (abstand + 6) / 40) % 31;
            int monat = 3 + (abstand + 26) / 30;

            DateTime ostersonntag = new DateTime(jahr, monat, tag);
            return ostersonntag;
        }
    }
}
