/*
 * Price-version choices: current is 0, last change is 1, and all is coded as 99999, far outside
 * the other two.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.RS.Enumerations
{
    public enum PriceAlternations
    {
        [ValueAndCaption(Caption = "aktuell")] Current = 0,
        [ValueAndCaption(Caption = "letzte Änderung")] LastChange = 1,
        [ValueAndCaption(Caption = "alle")] Everything = 99999,
    }
}
