using System;

using sytevel.Common.Core.Feiertage.Enumerations;

namespace sytevel.Common.Core.Feiertage
{
    /// <summary>
    /// Immutable holiday entry of a state.
    /// </summary>
    public class FeiertagsInfo : IFeiertagsInfo
    {
        public FeiertagsInfo(Bundesland bundesland, DateTime datum, Feiertag feiertag, Feiertagstyp feiertagstyp)
        {
            Bundesland = bundesland;
            Datum = datum;
            Feiertag = feiertag;
            Feiertagstyp = feiertagstyp;
        }

        public DateTime Datum { get; }

        public Bundesland Bundesland { get; }

        public Feiertag Feiertag { get; }

        public Feiertagstyp Feiertagstyp { get; }
    }
}
