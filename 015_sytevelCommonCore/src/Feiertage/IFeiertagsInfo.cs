/*
 * One holiday entry: its date, its state, which holiday it is, and whether it is a full or half
 * holiday.
 */
using System;

using sytevel.Common.Core.Feiertage.Enumerations;

namespace sytevel.Common.Core.Feiertage
{
    public interface IFeiertagsInfo
    {
        DateTime Datum { get; }
        Bundesland Bundesland { get; }
        Feiertag Feiertag { get; }
        Feiertagstyp Feiertagstyp { get; }
    }
}
