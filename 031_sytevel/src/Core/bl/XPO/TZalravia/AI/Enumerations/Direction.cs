/*
 * Import or export direction, each tagged with a one-letter code and a caption; None has empty
 * strings for both.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.AI.Enumerations {
    public enum Direction {
        [ValueAndCaption("", "")]
        None = 0, 
        [ValueAndCaption("I", "Import")]
        Import = 1, 
        [ValueAndCaption("E", "Export")]
        Export = 2
    }
}
