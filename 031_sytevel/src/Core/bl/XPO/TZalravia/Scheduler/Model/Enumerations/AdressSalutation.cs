/*
 * Salutations numbered from 1, so the default 0 is unnamed; None has an empty value and an empty
 * caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Enumerations
{
    public enum AdressSalutation
    {
        [ValueAndCaption("", "")]
        None = 1,

        [ValueAndCaption("Frau", "Frau")]
        Female = 2,

        [ValueAndCaption("Herr", "Herr")]
        Male = 3,
    }
}
