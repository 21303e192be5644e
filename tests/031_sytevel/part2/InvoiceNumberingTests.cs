using System;
using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Tests.TZalravia.Part1;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// Invoice numbers: a six-digit counter per company that wraps after 999999, printed through
    /// the company's mask (%C company, %Y year, %# counter).
    /// </summary>
    [Collection("PracticeDatabase")]
    public class InvoiceNumberingTests
    {
        private static void Fill(PracticeDatabase database, int counter, string mask)
        {
            database.Insert<Company>("000100000401", ("UserKey", "B1"));
            database.Insert<CompanyPreferences>("000100000402", ("Company", "000100000401"), ("InvoiceNoCounter", counter), ("InvoiceNoMask", mask));
            database.Insert<Invoice>("000100000403", ("Company", "000100000401"), ("CompanyPrefs", "000100000402"), ("DocumentType", "20"), ("FlowState", 0));
        }

        [Theory]
        [InlineData(41, 42)]
        [InlineData(999999, 1)]
        public void Next_invoice_number_is_stored_and_returned(int counter, int expected)
        {
            using (var database = new PracticeDatabase())
            {
                Fill(database, counter, null);

                using (var unitOfWork = new XPUnitOfWork(database.DataLayer))
                {
                    var preferences = unitOfWork.GetObjectByKey<CompanyPreferences>("000100000402");

                    Assert.Equal(expected, preferences.GetNextInvoiceNo());
                    Assert.Equal(expected + 1, preferences.GetNextInvoiceNo());
                }
            }
        }

        [Theory]
        [InlineData("RE%#", "RE000041")]
        [InlineData("%c/%Y/%#", "B1/{0}/000041")]
        [InlineData(null, "000041")]
        public void Invoice_number_is_printed_through_the_mask(string mask, string expected)
        {
            using (var database = new PracticeDatabase())
            {
                Fill(database, 41, mask);

                using (var unitOfWork = new XPUnitOfWork(database.DataLayer))
                {
                    var preferences = unitOfWork.GetObjectByKey<CompanyPreferences>("000100000402");
                    var invoice = unitOfWork.GetObjectByKey<Invoice>("000100000403");

                    Assert.Equal(string.Format(expected, DateTime.Now.Year), preferences.GetInvoiceNoFormatted(invoice));
                }
            }
        }
    }
}
