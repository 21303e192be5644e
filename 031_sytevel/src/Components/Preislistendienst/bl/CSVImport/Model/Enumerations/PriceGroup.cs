/*
 * Payer groups for price lists. Each pairs a short stored code with a caption, numbered 1 to 10
 * with no zero member. Captions can differ from the code; for example, BEI shows "Beihilfe" and BG
 * shows "Berufsgenossenschaft".
 */
using sytevel.Common.Attributes;
using sytevel.Common.Data.Abstractions;

namespace sytevel.Components.Preislistendienst.bl.CSVImport.Model.Enumerations
{
    public enum PriceGroup
    {
        [ValueAndCaption("AOK", "AOK")]
        AOK = 1,

        [ValueAndCaption("BEI", "Beihilfe")]
        BEI = 2,

        [ValueAndCaption("BG", "Berufsgenossenschaft")]
        BG = 3,

        [ValueAndCaption("BKK", "BKK")]
        BKK = 4,

        [ValueAndCaption("IKK", "IKK")]
        IKK = 5,

        [ValueAndCaption("LKK", "SVLFG (LKK)")]
        LKK = 6,

        [ValueAndCaption("NAPPS", "Bundesknappschaft")]
        NAPPS = 7,

        [ValueAndCaption("POSTA", "Postbeamtenkasse A")]
        POSTA = 8,

        [ValueAndCaption("VDAK", "VDEK")]
        VDAK = 9,

        [ValueAndCaption("HFS", "Heilfürsorge")]
        HFS = 10
    }
}
