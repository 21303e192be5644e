/*
 * Duration classes whose integer is the length in minutes and whose value string is a single
 * letter. Z = 0 means no time given; it is declared last but is the default.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Enumerations
{
    public enum ClassificationDuration
    {
        [ValueAndCaption("A", "5 Minuten")] A = 5,
        [ValueAndCaption("B", "10 Minuten")] B = 10,
        [ValueAndCaption("C", "15 Minuten")] C = 15,
        [ValueAndCaption("D", "20 Minuten")] D = 20,
        [ValueAndCaption("E", "25 Minuten")] E = 25,
        [ValueAndCaption("F", "30 Minuten")] F = 30,
        [ValueAndCaption("G", "35 Minuten")] G = 35,
        [ValueAndCaption("H", "40 Minuten")] H = 40,
        [ValueAndCaption("I", "45 Minuten")] I = 45,
        /// <summary>
        /// The letters skip J, O and U to Y, and the steps widen past 45 minutes, so neither the
        /// letter nor its position gives the minutes; only the integer does.
        /// </summary>
        [ValueAndCaption("K", "50 Minuten")] K = 50,
        [ValueAndCaption("L", "60 Minuten")] L = 60,
        [ValueAndCaption("M", "75 Minuten")] M = 75,
        [ValueAndCaption("N", "90 Minuten")] N = 90,
        [ValueAndCaption("P", "100 Minuten")] P = 100,
        [ValueAndCaption("Q", "120 Minuten")] Q = 120,
        [ValueAndCaption("R", "150 Minuten")] R = 150,
        [ValueAndCaption("S", "180 Minuten")] S = 180,
        [ValueAndCaption("T", "240 Minuten")] T = 240,
        [ValueAndCaption("Z", "Keine Zeitangabe")] Z = 0
    }
}
