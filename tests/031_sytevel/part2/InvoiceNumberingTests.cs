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
    /// the company's mask (%C company, %Y year, %# counter); employee statements draw their own
    /// document counter.
    /// </summary>
    public class InvoiceNumberingTests
    {
        private static void Fill(PracticeDatabase database, int counter, string mask, string documentType = "20", int? number = null, string agent = null)
        {
            database.Insert<Company>("000100000401", ("UserKey", "B1"));
            database.Insert<ReadOnlyInstitution>("000100000404", ("UserKey", "RZ"));
            database.Insert<CompanyPreferences>("000100000402", ("Company", "000100000401"), ("InvoiceNoCounter", counter), ("InvoiceNoMask", mask),
                ("DocumentNoCounter", 7), ("DocumentNoMask", "VB-%#"), ("DebitAccount", "K00123"), ("Agent", agent));
            database.Insert<Invoice>("000100000403", ("Company", "000100000401"), ("CompanyPrefs", "000100000402"), ("DocumentType", documentType),
                ("FlowState", 0), ("UserKey", number));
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

        [Fact]
        public void Employee_statement_draws_the_document_counter_and_its_mask()
        {
            using (var database = new PracticeDatabase())
            {
                Fill(database, 41, null, "70");

                using (var unitOfWork = new XPUnitOfWork(database.DataLayer))
                {
                    var preferences = unitOfWork.GetObjectByKey<CompanyPreferences>("000100000402");
                    var invoice = unitOfWork.GetObjectByKey<Invoice>("000100000403");

                    Assert.Equal(8, preferences.GetNextDocumentNo());
                    Assert.Equal("VB-000008", preferences.GetInvoiceNoFormatted(invoice));
                }
            }
        }

        /// <summary>
        /// A closed health-insurance invoice of a practice with a billing agent is numbered by the
        /// billing service: "Q", the last 4 characters of the debit account, the last 5 digits; the
        /// appendix ":0" follows a number only.
        /// </summary>
        [Theory]
        [InlineData("01", 1234567, "Q012334567:0")]
        [InlineData("20", 1234567, "1234567:0")]
        [InlineData("20", null, "")]
        public void Invoice_number_as_tax_field(string documentType, int? number, string expected)
        {
            using (var database = new PracticeDatabase())
            {
                Fill(database, 41, null, documentType, number, "000100000404");

                using (var unitOfWork = new XPUnitOfWork(database.DataLayer))
                {
                    var preferences = unitOfWork.GetObjectByKey<CompanyPreferences>("000100000402");
                    var invoice = unitOfWork.GetObjectByKey<Invoice>("000100000403");

                    Assert.Equal(expected, preferences.GetInvoiceNoAsTaxField(invoice, true));
                }
            }
        }
    }
}
