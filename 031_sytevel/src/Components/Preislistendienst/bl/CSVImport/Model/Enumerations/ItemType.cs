/*
 * Price list item kinds with captions only. Numbers run from 1 to 6, then 9 for special positions.
 * There is no zero member, so a default ItemType value of 0, such as in a fresh PriceRate, matches
 * none of them.
 */
using sytevel.Common.Attributes;
using sytevel.Common.Data.Abstractions;

namespace sytevel.Components.Preislistendienst.bl.CSVImport.Model.Enumerations
{
    public enum ItemType
    {
        [ValueAndCaption(Caption = "vorrangiges Heilmittel")]
        Prior = 1,
        [ValueAndCaption(Caption = "ergänzendes Heilmittel")]
        Additional = 2,
        [ValueAndCaption(Caption = "Hausbesuch")]
        HomeVisit = 3,
        [ValueAndCaption(Caption = "Kilometergeld")]
        Kilometre_Allowance = 4,
        [ValueAndCaption(Caption = "Wegegeldpauschale")]
        TurnpikeTollCharge = 5,
        [ValueAndCaption(Caption = "Therapiebericht")]
        Report = 6,
        [ValueAndCaption(Caption = "Sonderposition")]
        SpecialPosition = 9,
    }
}
