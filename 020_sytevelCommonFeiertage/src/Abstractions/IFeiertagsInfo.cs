/*
 * Read-only record of one calendar entry: its date, federal state, holiday and Feiertagstyp.
 */
using System;
using sytevel.Common.Enumerations;
namespace sytevel.Common.Feiertage.Abstractions
{
    public interface IFeiertagsInfo
    {
        DateTime Datum { get; }
        Bundesland Bundesland { get; }
        Feiertag Feiertag { get; }
        Feiertagstyp Feiertagstyp { get; }
    }
}
