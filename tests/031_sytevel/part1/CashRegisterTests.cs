using System;
using System.Linq;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.CR;
using sytevel.Core.bl.XPO.TZalravia.CR.Enumerations;
using Xunit;
using Company = sytevel.Core.bl.XPO.TZalravia.DI.Company;
using Preferences = sytevel.Core.bl.XPO.TZalravia.CR.Preferences;

namespace sytevel.Tests.TZalravia.Part1
{
    /// <summary>
    /// An open cash closing with three booked receipts as the cash register leaves them (a sale
    /// paid in cash with change, a sale paid by card, a cash deposit), and paid receipts waiting
    /// to be booked. Sales lines count -1, payments +1, change -1. New lines (AddItem: subtotal,
    /// payment, change) are practice entities that draw their UOID from the licence seat of the
    /// practice data layer, which cannot be opened here, so the receipts already hold theirs.
    /// </summary>
    public class CashRegisterTests : IDisposable
    {
        private readonly PracticeDatabase database = new PracticeDatabase();

        public CashRegisterTests()
        {
            database.Insert<Preferences>("000100000001", ("NextReceiptNo", 41), ("NextClosingNo", 7));
            database.Insert<Company>("000100000002");
            database.Insert<Closing>("000100000010", ("Flowstate", 0), ("ClosingNo", 0), ("Total", 179.7m), ("TotalExclusiveTax", 160m), ("Balance", 279.7m));
            Receipt("000100000020", ReceiptFlowstate.Booked, 40, "000100000010", 129.7m, 19.7m);
            Line<Item>("000100000021", "000100000020", "01", 119m, 19m, -1);
            Line<Item>("000100000022", "000100000020", "01", 10.7m, 0.7m, -1);
            Line<CalculatedItem>("000100000023", "000100000020", "00", 129.7m, 19.7m, -1);
            Line<PeripheryItem>("000100000024", "000100000020", "01", 150m, 0m, 1, "gegeben");
            Line<PeripheryItem>("000100000025", "000100000020", "01", 20.3m, 0m, -1, "Rückgeld");
            Receipt("000100000030", ReceiptFlowstate.Booked, 41, "000100000010", 50m, 0m);
            Line<Item>("000100000031", "000100000030", "01", 50m, 0m, -1);
            Line<PeripheryItem>("000100000032", "000100000030", "10", 50m, 0m, 1, "gegeben");
            Receipt("000100000035", ReceiptFlowstate.Booked, 42, "000100000010", 0m, 0m);
            Line<PeripheryItem>("000100000036", "000100000035", "01", 100m, 0m, 1, "Einlage");
            // Paid and waiting to be booked: exactly paid, underpaid, a card withdrawal, a cash
            // withdrawal above the cash the closing holds.
            Receipt("000100000050", ReceiptFlowstate.Payed, 0, null, 0m, 0m);
            Line<Item>("000100000051", "000100000050", "01", 59.5m, 9.5m, -1);
            Line<CalculatedItem>("000100000052", "000100000050", "00", 59.5m, 9.5m, -1);
            Line<PeripheryItem>("000100000053", "000100000050", "01", 59.5m, 0m, 1, "gegeben");
            Receipt("000100000060", ReceiptFlowstate.Payed, 0, null, 0m, 0m);
            Line<Item>("000100000061", "000100000060", "01", 59.5m, 9.5m, -1);
            Line<CalculatedItem>("000100000062", "000100000060", "00", 59.5m, 9.5m, -1);
            Line<PeripheryItem>("000100000063", "000100000060", "01", 50m, 0m, 1, "gegeben");
            Receipt("000100000070", ReceiptFlowstate.Payed, 0, null, 0m, 0m);
            Line<PeripheryItem>("000100000071", "000100000070", "10", -50m, 0m, 1, "Entnahme");
            Receipt("000100000080", ReceiptFlowstate.Payed, 0, null, 0m, 0m);
            Line<PeripheryItem>("000100000081", "000100000080", "01", -250m, 0m, 1, "Entnahme");
        }

        private void Receipt(string uoid, ReceiptFlowstate flowstate, int receiptNo, string closing, decimal total, decimal tax) =>
            database.Insert<Receipt>(uoid, ("Flowstate", (int)flowstate), ("ReceiptNo", receiptNo), ("Closing", closing), ("Company", "000100000002"),
                ("Total", total), ("Tax", tax), ("TotalExclusiveTax", total - tax),
                ("CreationDate", new DateTime(2024, 3, 5)), ("CreationTime", "10:15"));

        private void Line<T>(string uoid, string receipt, string itemType, decimal total, decimal tax, int signingFactor, string caption = null) where T : _Item =>
            database.Insert<T>(uoid, ("Receipt", receipt), ("ItemType", itemType), ("Total", total), ("Tax", tax), ("TotalExclusiveTax", total - tax),
                ("SigningFactor", signingFactor), ("Caption", caption));

        private int? StoredPreferences(Func<Preferences, int?> counter)
        {
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                return counter(unitOfWork.GetObjectByKey<Preferences>("000100000001"));
            }
        }

        public void Dispose() => database.Dispose();

        [Fact]
        public void A_receipt_totals_its_sales_and_balances_them_against_payments_and_change()
        {
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var receipt = unitOfWork.GetObjectByKey<Receipt>("000100000020");
                receipt.Calculate();

                Assert.Equal(129.7m, receipt.Total);
                Assert.Equal(19.7m, receipt.Tax);
                Assert.Equal(110m, receipt.TotalExclusiveTax);
                Assert.Equal(0m, receipt.Balance);
                Assert.Equal(129.7m, receipt.ItemSet.OfType<CalculatedItem>().Single().Total);
            }
        }

        /// <summary>
        /// Booking draws the receipt number (committed at once in the preferences) and books the
        /// receipt into the open closing; the accounting export after it makes an
        /// AccountingInterface, a practice entity whose construction draws a UOID from the licence
        /// seat of the practice data layer, which cannot be opened here. The booking rolls back.
        /// </summary>
        [Fact]
        public void Booking_a_paid_receipt_draws_its_number_and_stops_at_the_accounting_export()
        {
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var receipt = unitOfWork.GetObjectByKey<Receipt>("000100000050");

                var stop = Assert.Throws<InvalidOperationException>(() => receipt.Propagate(1));

                Assert.Contains("ungültiger DataLayer", stop.Message);
                Assert.Equal(42, StoredPreferences(p => p.NextReceiptNo));
                Assert.Equal(ReceiptFlowstate.Payed, receipt.Flowstate);
            }
        }

        [Theory]
        [InlineData("000100000060", 1, "Bon nicht ausgeglichen.")]
        [InlineData("000100000070", 1, "Eine Entnahme muss als Zahlungsart 'bar' verwenden.")]
        [InlineData("000100000080", 1, "Ein negativer Bargeldbestand ist nicht möglich.")]
        [InlineData("000100000020", 1, "Propagationsintervall überschritten.")]
        [InlineData("000100000020", -1, "Ein Stornovorgang für einen Bon ist nicht möglich!")]
        public void A_receipt_is_not_booked_unpaid_nor_withdrawn_beyond_the_cash_nor_cancelled(string uoid, int step, string message)
        {
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var receipt = unitOfWork.GetObjectByKey<Receipt>(uoid);

                Assert.Contains(message, Assert.ThrowsAny<Exception>(() => receipt.Propagate(step)).Message);
            }
        }

        /// <summary>
        /// Strict company separation compares the company of each line's source; a line without
        /// source (here a deposit) has none to compare.
        /// </summary>
        [Fact]
        public void A_receipt_with_a_line_without_source_is_paid_under_strict_company_separation()
        {
            Receipt("000100000090", ReceiptFlowstate.Opened, 0, null, 0m, 0m);
            Line<CalculatedItem>("000100000091", "000100000090", "00", 0m, 0m, -1);
            Line<PeripheryItem>("000100000092", "000100000090", "01", 100m, 0m, 1, "Einlage");

            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                unitOfWork.GetObjectByKey<Preferences>("000100000001").IsDefiniteCompanyReceiptRequired = true;
                var receipt = unitOfWork.GetObjectByKey<Receipt>("000100000090");

                receipt.Propagate(1);

                Assert.Equal(ReceiptFlowstate.Payed, receipt.Flowstate);
            }
        }

        [Fact]
        public void A_closing_sums_the_totals_of_its_receipts_and_their_signed_payments()
        {
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var closing = unitOfWork.GetObjectByKey<Closing>("000100000010");
                closing.Calculate();

                Assert.Equal(179.7m, closing.Total);
                Assert.Equal(19.7m, closing.Tax);
                Assert.Equal(279.7m, closing.Balance);
            }
        }

        [Fact]
        public void The_closing_wizard_sums_the_payments_per_kind_and_shows_the_cash_difference()
        {
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var assistant = new ClosingAssistant(unitOfWork) { Closing = unitOfWork.GetObjectByKey<Closing>("000100000010") };

                Assert.Equal(279.7m, assistant.TotalAmount);
                Assert.Equal(229.7m, assistant.CashAmount);
                Assert.Equal(0m, assistant.RemainingAmount);

                assistant.CurrentCashAmount = 250m;
                Assert.Equal(20.3m, assistant.RemainingAmount);
            }
        }

        [Fact]
        public void The_closing_wizard_leaves_what_is_not_withdrawn_as_new_cash_and_withdraws_no_more_than_counted()
        {
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var assistant = new ClosingAssistant(unitOfWork) { Closing = unitOfWork.GetObjectByKey<Closing>("000100000010") };
                assistant.CurrentCashAmount = 250m;

                assistant.CashDrawingAmount = 200m;
                Assert.Equal(50m, assistant.NewCashAmount);
                assistant.Validate(3);

                assistant.CurrentCashAmount = 240m;
                Assert.Equal(40m, assistant.NewCashAmount);

                assistant.NewCashAmount = -10m;
                Assert.Equal(250m, assistant.CashDrawingAmount);
                Assert.Equal("Der Entnahmebetrag kann nicht größer als der Bargeldbestand sein.", Assert.Throws<InvalidOperationException>(() => assistant.Validate(3)).Message);
            }
        }

        /// <summary>
        /// No difference and nothing withdrawn: the wizard closes the closing, which validates and
        /// sums its receipts and draws the closing number (committed at once in the preferences);
        /// the accounting export after it makes an AccountingInterface, whose construction draws
        /// a UOID from the licence seat of the practice data layer. Everything rolls back.
        /// </summary>
        [Fact]
        public void The_closing_wizard_closes_the_closing_with_its_number_up_to_the_accounting_export()
        {
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var assistant = new ClosingAssistant(unitOfWork) { Closing = unitOfWork.GetObjectByKey<Closing>("000100000010") };
                assistant.CashDrawingAmount = 0m;

                var stop = Assert.Throws<InvalidOperationException>(() => assistant.Execute());

                Assert.Contains("ungültiger DataLayer", stop.Message);
                Assert.Equal(8, StoredPreferences(p => p.NextClosingNo));
            }
        }

        [Theory]
        [InlineData(-1, "EIn Kassenabschluß kann nicht storniert werden.")]
        [InlineData(2, "Propagationsintervall überschritten.")]
        public void A_closing_is_not_reopened_nor_stepped_past_closed(int step, string message)
        {
            database.Insert<Closing>("000100000011", ("Flowstate", 1), ("ClosingNo", 6));
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var closing = unitOfWork.GetObjectByKey<Closing>(step < 0 ? "000100000011" : "000100000010");
                Assert.Equal(message, Assert.Throws<InvalidOperationException>(() => closing.Propagate(step)).Message);
            }
        }
    }
}
