/*
 * Document kinds whose value strings are two-digit codes. Implicit numbering starts at 0, jumps to
 * 5 at II_LVA (so II_BFA is 6 and II_Single 7), and AI_Normal is 10; code 04 has no member.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.KTR302.Model.Enumerations
{
    public enum DocumentType
    {
        [ValueAndCaption("00", "Kassenrechnung Papier")]
        II_Paper,

        [ValueAndCaption("01", "Kassenrechnung Testbetrieb")]
        II_302T,

        [ValueAndCaption("02", "Kassenrechnung Echtbetrieb")]
        II_302E,

        [ValueAndCaption("03", "Kassenrechnung Mischbetrieb")]
        II_302E_EXT,

        [ValueAndCaption("05", "Sammelrechnung stationär")]
        II_LVA = 5,

        [ValueAndCaption("06", "Sammelrechnung BFA")]
        II_BFA,

        [ValueAndCaption("07", "Einzelrechnung stationär")]
        II_Single,

        [ValueAndCaption("10", "BG/GUV-Rechnung")]
        AI_Normal = 10,
    }
}
