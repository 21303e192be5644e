/*
 * Declares two enums whose members each carry a ValueAndCaption attribute with two strings.
 * Numbering starts at 1, and None holds empty strings.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Enumerations
{
    public enum CoPaymentRequired
    {
        [ValueAndCaption("", "")]
        None = 1,
        [ValueAndCaption("Ja", "Ja")]
        Yes = 2,
        [ValueAndCaption("Nein","Nein")]
        No = 3,
    }
    public enum Sex
    {
        [ValueAndCaption("", "")]
        None = 1,
        /// <summary>
        /// The first string is a one-letter code and the second is the full word.
        /// </summary>
        [ValueAndCaption("W", "weiblich")]
        Female = 2,
        [ValueAndCaption("M", "männlich")]
        Male = 3,
    }
}
