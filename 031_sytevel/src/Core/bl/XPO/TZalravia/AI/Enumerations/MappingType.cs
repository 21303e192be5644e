/*
 * Mapping targets are revenue account, cost centre, cost object or stock account, numbered 0 to 3
 * with German captions.
 */
using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.AI.Enumerations {
    public enum MappingType {
        [ValueAndCaption(Caption = "Erlöskonto")]
        RevenueAccount = 0,
        [ValueAndCaption(Caption = "Kostenstelle")]
        CostCenter = 1,
        [ValueAndCaption(Caption = "Kostenträger")]
        CostObject = 2,
        [ValueAndCaption(Caption = "Bestandskonto")]
        StockAccount = 3        
    }
}
