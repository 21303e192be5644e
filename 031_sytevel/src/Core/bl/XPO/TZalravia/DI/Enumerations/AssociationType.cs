/*
 * Professional associations grouped by therapy field, each with a German caption. The blocks start
 * at 1, 10, 20 and 30, so integer division by 10 gives 0 for physiotherapy (and None), 1 for
 * ergotherapy, 2 for speech therapy and 3 for podiatry.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations {
    public enum AssociationType {
        [ValueAndCaption(Caption = "Keine Angabe")]
        None = 0,

        // Verbände Physiotherapie
        [ValueAndCaption(Caption = "IFK - Bundesverband selbstständiger Physiotherapeuten e.V.")]
        IFK = 1,
        [ValueAndCaption(Caption = "ZVK - Deutscher Verband für Physiotherapie (ZVK) e.V.")]
        ZVK = 2,
        [ValueAndCaption(Caption = "VPT - Verband Physikalische Therapie – Vereinigung für die physiotherapeutischen Berufe e.V.")]
        VPT = 3,
        [ValueAndCaption(Caption = "VDB - Physiotherapieverband e.V.")]
        VDB = 4,
        /// <summary>
        /// Unlike most captions here, this one and the one for PVS carry no leading abbreviation.
        /// </summary>
        [ValueAndCaption(Caption = "Verband selbständiger Krankengymnasten e.V.")]
        VSK = 5,
        [ValueAndCaption(Caption = "Physiotherapieverband der Selbständigen e.V.")]
        PVS = 6,

        // Verbände Ergotherapie
        [ValueAndCaption(Caption = "BED - Bundeverband für Ergotherapeuten in Deutschland e.V.")]
        BED = 10,
        [ValueAndCaption(Caption = "DVE - Deutscher Verband der Ergotherapeuten e.V.")]
        DVE = 11,

        // Verbände Logopädie
        [ValueAndCaption(Caption = "dbl - Deutscher Bundesverband für Logopädie e.V.")]
        dbl = 20,
        /// <summary>
        /// Member names in this block are lower case, matching the abbreviations in their captions;
        /// e.g. dbs = 21, and 21 / 10 = 2.
        /// </summary>
        [ValueAndCaption(Caption = "dbs - Deutscher Bundesverband der akademischen Sprachtherapeuten e.V.")]
        dbs = 21,
        [ValueAndCaption(Caption = "dgs - Deutsche Gesellschaft für Sprachheilpädagogik e.V.")]
        dgs = 22,
        [ValueAndCaption(Caption = "dba - Deutscher Bundesverband der Atem-, Sprech- und Stimmlehrer/innen Lehrervereinigung Schlaffhorst-Andersen e. V.")]
        dba = 23,

        // Verbände Podologie
        [ValueAndCaption(Caption = "VDP - Verband Deutscher Podologen e.V.")]
        VDP = 30,
        /// <summary>
        /// This is the highest value; 32 and above, like the gaps 7 to 9, 12 to 19 and 24 to 29,
        /// cast to unnamed values.
        /// </summary>
        [ValueAndCaption(Caption = "ZFD - Zentralverband der Podologen und Fusspfleger Deutschlands e.V.")]
        ZFD = 31
    }
}
