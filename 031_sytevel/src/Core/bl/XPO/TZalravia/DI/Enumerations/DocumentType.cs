/*
 * Document kinds with two-digit codes equal to their values, e.g. "05" for 5; the II block spans 0
 * to 7 without 4, and the AI block starts at 10.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations {
    public enum DocumentType {

        // II - Input Invoice

        [ValueAndCaption("00", "Kassenrechnung Papier")]
        II_Paper = 0,
        /// <summary>
        /// The captions mark 01 as test operation and 02 as live operation.
        /// </summary>
        [ValueAndCaption("01", "Kassenrechnung Testbetrieb")]
        II_302T = 1,
        [ValueAndCaption("02", "Kassenrechnung Echtbetrieb")]
        II_302E = 2,
        [ValueAndCaption("03", "Kassenrechnung Mischbetrieb")]
        II_302E_EXT = 3, // Echt und Test in einer Datei
        [ValueAndCaption("05", "Sammelrechnung stationär")]
        II_LVA = 5,
        [ValueAndCaption("06", "Sammelrechnung BFA")]
        II_BFA = 6,
        [ValueAndCaption("07", "Einzelrechnung stationär")]
        II_Single = 7,

        // AI - Ausgangsrechnung

        [ValueAndCaption("10", "BG/GUV-Rechnung")]
        AI_Normal = 10,
    }
}
