/*
 * Insurance umbrella organisations whose values equal their nine-digit code strings, e.g.
 * 109910000 for AOK_BV; no member is 0, so a zero-initialised field names none.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations {
    public enum InsuranceOrganisation {
        [ValueAndCaption("109910000", "AOK - AOK Bundesverband")]
        AOK_BV = 109910000,
        /// <summary>
        /// This is the smallest value even though it is declared second, so numeric order and
        /// declaration order differ.
        /// </summary>
        [ValueAndCaption("104027544", "BKK - BKK Dachverband")]
        BKK_DV = 104027544,
        [ValueAndCaption("109900019", "IKK - IKK Bundesverband")]
        IKK_BV = 109900019,
        [ValueAndCaption("109905003", "KBS - Knappschaft Bahn See")]
        KBS = 109905003,
        [ValueAndCaption("109908701", "SVLFG - Sozialversicherung für Landwirtschaft, Forsten und Gartenbau")]
        SVLFG = 109908701,
        [ValueAndCaption("109979990", "VDEK - Verband der Ersatzkassen")]
        VDEK = 109979990
    }
}
