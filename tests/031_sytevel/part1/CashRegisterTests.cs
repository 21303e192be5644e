using System;
using System.Linq;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.CR;
using Xunit;

namespace sytevel.Tests.TZalravia.Part1
{
    /// <summary>
    /// Two receipts of one cash closing: sales, a subtotal line, cash and card payments.
    /// </summary>
    public class CashRegisterTests : IDisposable
    {
        private readonly PracticeDatabase database = new PracticeDatabase();

        public CashRegisterTests()
        {
            database.Insert<Closing>("000100000010");
            database.Insert<Receipt>("000100000020", ("Closing", "000100000010"));
            database.Insert<Item>("000100000021", ("Receipt", "000100000020"), ("Total", 119m), ("Tax", 19m), ("SigningFactor", 1));
            database.Insert<Item>("000100000022", ("Receipt", "000100000020"), ("Total", 10.7m), ("Tax", 0.7m), ("SigningFactor", 1));
            database.Insert<CalculatedItem>("000100000023", ("Receipt", "000100000020"));
            database.Insert<PeripheryItem>("000100000024", ("Receipt", "000100000020"), ("ItemType", "01"), ("Total", 150m), ("SigningFactor", 1));
            database.Insert<PeripheryItem>("000100000025", ("Receipt", "000100000020"), ("ItemType", "01"), ("Total", 20.3m), ("SigningFactor", -1));
            database.Insert<Receipt>("000100000030", ("Closing", "000100000010"));
            database.Insert<PeripheryItem>("000100000031", ("Receipt", "000100000030"), ("ItemType", "10"), ("Total", 50m), ("SigningFactor", 1));
            database.Insert<PeripheryItem>("000100000032", ("Receipt", "000100000030"), ("ItemType", "01"), ("Total", 350.3m), ("SigningFactor", 1));
        }

        public void Dispose() => database.Dispose();

        [Fact]
        public void A_receipt_totals_its_sales_negated_and_balances_them_against_the_payments()
        {
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var receipt = unitOfWork.GetObjectByKey<Receipt>("000100000020");
                receipt.Calculate();

                Assert.Equal(-129.7m, receipt.Total);
                Assert.Equal(-19.7m, receipt.Tax);
                Assert.Equal(-110m, receipt.TotalExclusiveTax);
                Assert.Equal(259.4m, receipt.Balance);
                Assert.Equal(-129.7m, receipt.ItemSet.OfType<CalculatedItem>().Single().Total);
            }
        }

        [Fact]
        public void The_closing_wizard_sums_the_payments_per_kind_and_shows_the_cash_difference()
        {
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var assistant = new ClosingAssistant(unitOfWork) { Closing = unitOfWork.GetObjectByKey<Closing>("000100000010") };

                Assert.Equal(530m, assistant.TotalAmount);
                Assert.Equal(480m, assistant.CashAmount);
                Assert.Equal(0m, assistant.RemainingAmount);

                assistant.CurrentCashAmount = 500m;
                Assert.Equal(20m, assistant.RemainingAmount);
            }
        }
    }
}
