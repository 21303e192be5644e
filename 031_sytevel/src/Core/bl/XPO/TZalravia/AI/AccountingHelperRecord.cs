/*
 * Holds one posting line as plain data: two account numbers, a tax code, gross, net and tax
 * amounts, a tax rate, and cost centre and cost object numbers. AccountingInterface.Map passes
 * lists of these through.
 */
using NLog;

namespace sytevel.Core.bl.XPO.TZalravia.AI
{
    public sealed class AccountingHelperRecord
    {
        public string AccountNo1 { get; set; }

        public string AccountNo2 { get; set; }

        public string TaxCode { get; set; }

        public decimal? Total { get; set; }

        public decimal? TotalExclusiveTax { get; set; }

        public decimal? Tax { get; set; }

        public double? TaxRate { get; set; }

        public string CostCenterNo { get; set; }

        public string CostObjectNo { get; set; }
    }
}
