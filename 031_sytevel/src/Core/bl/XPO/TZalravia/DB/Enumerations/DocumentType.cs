/*
 * File, PDF or OLE document kind; the DI namespace has its own DocumentType, so importing both
 * namespaces needs qualified names.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DB.Enumerations {
    public enum DocumentType  {
        [ValueAndCaption(Caption="Datei")]
        File = 0,
        [ValueAndCaption(Caption="PDF Dokument")]
        PDF  = 1,
        [ValueAndCaption(Caption="OLE Dokument")]
        OLE  = 2
    }
}
