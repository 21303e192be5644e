/*
 * Five transfer directions between ledger and employees, each with a German caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.AI.Enumerations {
    public enum CSTransferMode {        
        [ValueAndCaption(Caption="Aus")]
        None = 0,
        [ValueAndCaption(Caption="Fibu an Mitarbeiter")]
        ToEmployees = 1,
        [ValueAndCaption(Caption="Mitarbeiter an Fibu")]
        FromEmployees = 2,
        /// <summary>
        /// 3 is 1 | 2, and 6 holds bit 2 too, so value &amp; 2 is non-zero for 2, 3 and 6.
        /// </summary>
        [ValueAndCaption(Caption="Bidirektional")]
        Bidirectional = 3,
        [ValueAndCaption(Caption="Mitarbeiter an Fibu mit Sofortausgleich")]
        FromEmployeesWithDirectClearing = 6
    }
}
