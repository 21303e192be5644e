/*
 * Kinds of billing line items, each tagged with a German caption only and no value string.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.RS.Enumerations
{
    public enum ItemType
    {
        [ValueAndCaption(Caption = "vorrangiges Heilmittel")] Prior = 1,
        [ValueAndCaption(Caption = "ergänzendes Heilmittel")] Additional = 2,
        [ValueAndCaption(Caption = "Hausbesuch")] HomeVisit = 3,
        [ValueAndCaption(Caption = "Kilometergeld")] Kilometre_Allowance = 4,
        [ValueAndCaption(Caption = "keine Taxierung")] NoTax = 5,
        [ValueAndCaption(Caption = "Wegegeldpauschale")] TurnpikeTollCharge = 6,
        [ValueAndCaption(Caption = "Therapiebericht")] Report = 7,
        [ValueAndCaption(Caption = "Verkauf")] Sales = 8,
        [ValueAndCaption(Caption = "Sonderposition")] SpecialPosition = 9,
        /// <summary>
        /// Numbering has gaps: 1 to 9 are consecutive, then comes 70, then 101 to 103 and 110 to
        /// 111, and no member is 0.
        /// </summary>
        [ValueAndCaption(Caption = "Hygienepauschale")] Hygienepauschale = 70,
        /// <summary>
        /// Members from 101 upward form a range apart from the 1 to 9 block; the three 10x members
        /// share the caption word Pflegesatz and differ only in its qualifier.
        /// </summary>
        [ValueAndCaption(Caption = "Pflegesatz stationär")] Hospital_per_diem_charge_stationary = 101,
        [ValueAndCaption(Caption = "Pflegesatz ambulant")] Hospital_per_diem_charge_ambulant = 102,
        [ValueAndCaption(Caption = "Pflegesatz Einzelnachweis")] Hospital_per_diem_charge_inidividual = 103,
        [ValueAndCaption(Caption = "Fallpauschale")] Lump_compensation = 110,
        [ValueAndCaption(Caption = "Sonderentgelt")] SpecialFee = 111,
    }
}
