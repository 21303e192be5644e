using System;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Core.bl.XPO.TZalravia.IN.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Tests.TZalravia.Part1;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// Checks and report files of an invoice, as the legacy program asks for them before printing.
    /// </summary>
    public class InvoiceTests
    {
        /// <summary>
        /// An invoice may not bill treatment records priced from a list that is billable only later.
        /// </summary>
        [Theory]
        [InlineData(0, false)]
        [InlineData(1, true)]
        public void Invoice_with_prices_billable_only_later_is_refused(int daysUntilBillable, bool refused)
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<Invoice>("000100000701", ("DocumentType", "20"), ("FlowState", 0));
                database.Insert<SimpleTransitCase>("000100000702", ("Invoice", "000100000701"));
                database.Insert<Einzelfallnachweis>("000100000703", ("Verordnung", "000100000702"), ("Preisliste", "000100000704"));
                database.Insert<PriceList>("000100000704", ("UserKey", "VDEK-2025"), ("ErsteAbrechnungAb", DateTime.Today.AddDays(daysUntilBillable)));

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var invoice = unitOfWork.GetObjectByKey<Invoice>("000100000701");

                    var exception = Record.Exception(() => invoice.VerifyInvoice());

                    Assert.Equal(refused, exception?.Message.Contains("Preisliste 'VDEK-2025'") == true);
                }
            }
        }

        /// <summary>
        /// The legacy program names the script file and the seven class IDs of the invoice lines.
        /// </summary>
        [Fact]
        public void Script_call_without_the_class_ids_is_refused()
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<Invoice>("000100000701", ("DocumentType", "20"), ("FlowState", 0));

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var invoice = unitOfWork.GetObjectByKey<Invoice>("000100000701");

                    Assert.Contains("Die Argumente 'INSUM.SQL;661;662' sind ungültig.", Assert.ThrowsAny<Exception>(() => invoice.ExecuteSQLScriptFromTZalravia("INSUM.SQL;661;662")).Message);
                }
            }
        }

        [Theory]
        [InlineData(DocumentType.II_302T, "INII302T.RPT", "INIIAPDX.RPT")]
        [InlineData(DocumentType.PI_Lapse, "INPI.RPT", "")]
        [InlineData(DocumentType.AI_Linear, "", "")]
        public void Report_files_follow_the_document_type(DocumentType documentType, string expected1, string expected2)
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<Invoice>("000100000701", ("DocumentType", "20"), ("FlowState", 0));

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    unitOfWork.GetObjectByKey<Invoice>("000100000701").GetReportDefinitionFiles(documentType, out string reportFile1, out string reportFile2);

                    Assert.Equal(expected1, reportFile1);
                    Assert.Equal(expected2, reportFile2);
                }
            }
        }
    }
}
