/*
 * Same as InsurancePermissionType but without long-term approval, leaving only None (empty code)
 * and SinglePermission ("1").
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// Genehmigungsart (§ 302)
    /// </summary>
    public enum InsurancePermissionType302 {
        [ValueAndCaption("", "keine Genehmigung")]
        None = 0,
        [ValueAndCaption("1", "Genehmigung im Einzelfall")]
        SinglePermission = 1,
    }
}
