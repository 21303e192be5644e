/*
 * Export message states New, Finished and Error sit at 0, 9 and 99; casting any other int yields
 * an unnamed value.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DB.Enumerations {
    public enum ExportMessageStatus {
        [ValueAndCaption(Caption="Neu")]
        New      = 0,
        [ValueAndCaption(Caption="Fertig")]
        Finished = 9,
        [ValueAndCaption(Caption="Fehler")]
        Error    = 99
    }
}
