/*
 * Ranks how strongly a search word points to a position number: 0 no rating, 1 normal, 2 high.
 */
using sytevel.Common.Attributes;

namespace sytevel.Common.Stammdatendienst.Model.Enumerations
{
    public enum Prioritaet : int
    {
        [ValueAndCaption(Caption = "Keine Wertung")]
        Keine_Wertung = 0,
        [ValueAndCaption(Caption = "Normal")]
        Normal = 1,
        [ValueAndCaption(Caption = "Hoch")]
        Hoch = 2,
    }
}
