/*
 * Professional associations for the price list import, each with only a caption set, so no stored
 * value string is given here. As the captions show, the numbers fall into blocks by field: 1 to 6
 * physiotherapy, 10 to 11 occupational therapy, 20 to 23 speech therapy and 30 to 31 podiatry.
 * None (0) is shown as no information.
 */
using sytevel.Common.Attributes;
using sytevel.Common.Data.Abstractions;

namespace sytevel.Components.Preislistendienst.bl.CSVImport.Model.Enumerations
{
    public enum Association
    {
        [ValueAndCaption(Caption = "Keine Angabe")] None = 0,
        [ValueAndCaption(Caption = "IFK - Bundesverband selbstständiger Physiotherapeuten e.V.")] IFK = 1,
        [ValueAndCaption(Caption = "ZVK - Deutscher Verband für Physiotherapie (ZVK) e.V.")] ZVK = 2,
        [ValueAndCaption(Caption = "VPT - Verband Physikalische Therapie – Vereinigung für die physiotherapeutischen Berufe e.V.")] VPT = 3,
        [ValueAndCaption(Caption = "VDB - Physiotherapieverband e.V.")] VDB = 4,
        [ValueAndCaption(Caption = "Verband selbständiger Krankengymnasten e.V.")] VSK = 5,
        [ValueAndCaption(Caption = "Physiotherapieverband der Selbständigen e.V.")] PVS = 6,
        /// <summary>
        /// Values jump from 6 to 10, so code must not assume consecutive numbers.
        /// </summary>
        [ValueAndCaption(Caption = "BED - Bundeverband für Ergotherapeuten in Deutschland e.V.")] BED = 10,
        [ValueAndCaption(Caption = "DVE - Deutscher Verband der Ergotherapeuten e.V.")] DVE = 11,
        /// <summary>
        /// The lower-case member names follow the abbreviations in their captions and must be used
        /// exactly as spelled.
        /// </summary>
        [ValueAndCaption(Caption = "dbl - Deutscher Bundesverband für Logopädie e.V.")] dbl = 20,
        [ValueAndCaption(Caption = "dbs - Deutscher Bundesverband der akademischen Sprachtherapeuten e.V.")] dbs = 21,
        [ValueAndCaption(Caption = "dgs - Deutsche Gesellschaft für Sprachheilpädagogik e.V.")] dgs = 22,
        [ValueAndCaption(Caption = "dba - Deutscher Bundesverband der Atem-, Sprech- und Stimmlehrer/innen Lehrervereinigung Schlaffhorst-Andersen e. V.")] dba = 23,
        [ValueAndCaption(Caption = "VDP - Verband Deutscher Podologen e.V.")] VDP = 30,
        [ValueAndCaption(Caption = "ZFD - Zentralverband der Podologen und Fusspfleger Deutschlands e.V.")] ZFD = 31

    }
}
