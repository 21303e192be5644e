/*
 * Two database kinds, numbered 1 and 2, each carrying its own name as the attribute value; 0
 * matches no member.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.Database.Enumerations {

    /// <summary>
    /// Datenbanktyp
    /// </summary>
    public enum DatabaseType {
        [ValueAndCaption("TPBCL")]
        TPBCL = 1,
        [ValueAndCaption("XMIG")]
        XMIG = 2
    }
}
