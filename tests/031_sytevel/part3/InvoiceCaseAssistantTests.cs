using System.IO;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Daten.Abrechnungsfaelle;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Model.Data.Abstractions.Kartei.Enumerations;
using sytevel.Service.SYREVAN.Extensions;
using G = sytevel.HMR2020.GraphQL.Client.GraphTypes;
using Xunit;

namespace sytevel.Tests.TZalravia.Components
{
    public class InvoiceCaseAssistantTests
    {
        [Fact]
        public void Scanned_prescription_form_is_read_into_the_2020_assistant()
        {
            string file = Path.Combine(Path.GetTempPath(), "scan-" + System.Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, "<Dokument><Klassifikation>13</Klassifikation>" +
                "<Katalog><Hausbesuch>Ja</Hausbesuch><Therapiebericht>Ja</Therapiebericht></Katalog>" +
                "<Diagnose><Diagnosetext>Lumbago;akut</Diagnosetext><ICD-10-Code>m5412</ICD-10-Code><Therapieziele>schmerzfrei</Therapieziele></Diagnose></Dokument>");
            var dataLayer = InMemoryConnectionHelper.GetInMemoryDataLayer(new[] { typeof(NewInvoiceCaseAssistant2020) }, AutoCreateOption.DatabaseAndSchema);

            using (var unitOfWork = new XPUnitOfWork(dataLayer))
            {
                var assistant = new NewInvoiceCaseAssistant2020(unitOfWork);
                assistant.LoadFromFile(new FileInfo(file));
                assistant.Import();

                Assert.Equal(typeof(InsurancePrescription2020), assistant.CaseType);
                Assert.True(assistant.IsHomeVisit);
                Assert.True(assistant.IsMDReportNecessary);
                Assert.Equal("Lumbago akut", assistant.Diagnosis);
                Assert.Equal("M54.12", assistant.ICDCode);
                Assert.Equal("schmerzfrei", assistant.TherapyTargets);
            }
        }

        [Fact]
        public void Prescription_of_the_2020_assistant_is_mapped_to_the_check_input()
        {
            var dataLayer = InMemoryConnectionHelper.GetInMemoryDataLayer(new[] { typeof(NewInvoiceCaseAssistant2020) }, AutoCreateOption.DatabaseAndSchema);

            using (var unitOfWork = new XPUnitOfWork(dataLayer))
            {
                var assistant = new NewInvoiceCaseAssistant2020(unitOfWork);
                assistant.HeilmittelBereich = Heilmittelbereich.Ergotherapie;
                assistant.Verordnungsart = Verordnungsart.Folgeverordnung;
                assistant.HasLeitsymptomatikFlagA = true;
                assistant.HasLeitsymptomatikFlagX = true;
                assistant.ICDCode = "M54.12";

                G.HeilmittelVerordnungInputType input = assistant.ToVerordnungInputType();

                Assert.Equal(G.Heilmittelbereich.ERGOTHERAPIE, input.heilmittelbereich);
                Assert.Equal(G.Verordnungsart.FOLGEVERORDNUNG, input.verordnungsart);
                Assert.Equal("A,X", string.Join(",", input.leitsymptomatiken));
                Assert.Equal(G.Genehmigungsart.KEINE, input.genehmigungsart);
                Assert.Equal(G.Verordnungsbesonderheit.KEINE, input.verordnungsbesonderheit);
                Assert.Equal(new[] { "M54.12" }, input.iCD10);
                Assert.Empty(input.positionen);
            }
        }
    }
}
