/*
 * Two day-counting modes with captions only; no member is 0, so a default-initialised value
 * matches neither.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.RS.Enumerations
{
    public enum DayCalculator
    {
        [ValueAndCaption(Caption = "Kalendertage")] WeekDays = 1,
        [ValueAndCaption(Caption = "Arbeitstage")] WorkDays = 2
    }
}
