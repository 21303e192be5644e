/*
 * Holds one entry of the list that BundeslandFeiertagskalender.GetFeiertage builds for a given
 * year and state, with all four values set once in the constructor.
 */
using System;
using System.Globalization;
using sytevel.Common.Enumerations;
using sytevel.Common.Extensions;
using sytevel.Common.Feiertage.Abstractions;

namespace sytevel.Common.Feiertage.Model
{
    class FeiertagsInfo : IFeiertagsInfo
    {
        public FeiertagsInfo(Bundesland bundesland, DateTime datum, Feiertag feiertag, Feiertagstyp feiertagstyp)
        {
            Bundesland = bundesland;
            Datum = datum;
            Feiertag = feiertag;
            Feiertagstyp = feiertagstyp;
        }
        public DateTime Datum { get; private set; }
        public Bundesland Bundesland { get; }
        public Feiertag Feiertag { get; }
        public Feiertagstyp Feiertagstyp { get; }
        /// <summary>
        /// Invariant culture makes the weekday appear in English, for example "Sunday" for
        /// Christmas Day 2022.
        /// </summary>
        public override string ToString() => $"{Bundesland.GetEnumCaption()}:  {Feiertag.GetEnumCaption()} - {Datum.ToString("dd.MM.yyyy (dddd)", CultureInfo.InvariantCulture)} [{Feiertagstyp.GetEnumCaption()}]";
    }
}
