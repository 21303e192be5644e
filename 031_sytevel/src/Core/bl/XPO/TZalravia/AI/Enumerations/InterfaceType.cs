/*
 * Choice of accounting interface; each code FI00 to FI04 ends in the member's numeric value, e.g.
 * FI03 for Datev at 3.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.AI.Enumerations {
    public enum InterfaceType {
        [ValueAndCaption("FI00", "keine Fibu-Schnittstelle")]
        None = 0,
        [ValueAndCaption("FI01", "Lexware")]
        Lexware = 1,
        [ValueAndCaption("FI02", "Addison TopFib")]
        AddisonTopFib = 2,
        [ValueAndCaption("FI03", "Datev Windowsprogramme (KNE)")]
        Datev = 3,
        [ValueAndCaption("FI04", "XSLT Stylesheet")]
        XSLT = 4
    }
}
