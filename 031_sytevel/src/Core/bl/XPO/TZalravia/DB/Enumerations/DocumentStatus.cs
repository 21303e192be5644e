/*
 * Six document states numbered 0 to 5, from new through granted or denied to imported, database
 * and error, each with a German caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DB.Enumerations {
    public enum DocumentStatus {
        [ValueAndCaption(Caption="Neu")]
        New = 0,
        [ValueAndCaption(Caption="Freigegeben")]
        Granted = 1,
        [ValueAndCaption(Caption="Verweigert")]
        Denied = 2,
        [ValueAndCaption(Caption="Importiert")]
        Imported = 3,
        [ValueAndCaption(Caption="Datenbank")]
        Database = 4,
        [ValueAndCaption(Caption="Fehler")]
        Error = 5
    }
}
