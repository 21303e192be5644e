/*
 * Invoicing transfer settings with German captions; only 0, 2 and 6 are named.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.AI.Enumerations {
    public enum INTransferMode {
        [ValueAndCaption(Caption="Aus")]
        None = 0,
        [ValueAndCaption(Caption="Fakturierung an Fibu")]
        Accounting = 2,
        /// <summary>
        /// Shares bit 2 with Accounting, so value &amp; 2 matches both.
        /// </summary>
        [ValueAndCaption(Caption="Fakturierung an Fibu mit Sofortausgleich")]
        AccountingWithDirectClearing = 6        
    }
}
