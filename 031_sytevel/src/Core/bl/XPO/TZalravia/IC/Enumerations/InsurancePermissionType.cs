/*
 * Lists approval kinds with one-digit codes matching the enum numbers. The exception is None, the
 * zero default, which carries an empty code.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.IC.Enumerations {

    /// <summary>
    /// Genehmigungsart
    /// </summary>
    public enum InsurancePermissionType {
        [ValueAndCaption("", "keine Genehmigung")]
        None = 0,
        [ValueAndCaption("1", "Genehmigung im Einzelfall")]
        SinglePermission = 1,
        [ValueAndCaption("2", "Langfristige Genehmigung")]
        LongTermPermission = 2
    }
}
