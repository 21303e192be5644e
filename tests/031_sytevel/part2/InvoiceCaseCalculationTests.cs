using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Tests.TZalravia.Part1;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// Case totals: transit items with a positive sign are expenses, with a negative sign payments;
    /// the case amount and tax are the sums of its service templates.
    /// </summary>
    [Collection("PracticeDatabase")]
    public class InvoiceCaseCalculationTests
    {
        [Fact]
        public void Calculate_sums_the_transit_items_of_the_case()
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<SimpleTransitCase>("000100000201", ("Total", 99m), ("Tax", 9m));
                database.Insert<TransitItem>("000100000211", ("InvoiceCase", "000100000201"), ("CalculationMode", (int)TransitItemCalculationMode.Auslagen),
                    ("Total", 30m), ("SigningFactor", 1));
                database.Insert<TransitItem>("000100000212", ("InvoiceCase", "000100000201"), ("CalculationMode", (int)TransitItemCalculationMode.Reisekosten),
                    ("Total", 12.5m), ("SigningFactor", 1));
                database.Insert<TransitItem>("000100000213", ("InvoiceCase", "000100000201"), ("CalculationMode", (int)TransitItemCalculationMode.Uebertrag),
                    ("Total", 20m), ("SigningFactor", -1));

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var transitCase = unitOfWork.GetObjectByKey<SimpleTransitCase>("000100000201");

                    transitCase.Calculate(false);

                    Assert.Equal(42.5m, transitCase.Expenses);
                    Assert.Equal(20m, transitCase.Payments);
                    Assert.Equal(0m, transitCase.Total);
                    Assert.Equal(0m, transitCase.Tax);
                }
            }
        }
    }
}
