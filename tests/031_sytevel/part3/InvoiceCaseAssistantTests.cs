using System.IO;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Daten.Abrechnungsfaelle;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Model.Data.Abstractions.Kartei.Enumerations;
using sytevel.Service.SYREVAN.Abrechnungsfaelle;
using sytevel.Service.SYREVAN.Extensions;
using sytevel.Tests.HMR;
using sytevel.Tests.TZalravia.Part1;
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
                Assert.Equal(DocumentType.Muster13_2020, assistant.DocumentType);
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

        [Fact]
        public void Parameter_string_chooses_patient_and_company_and_the_company_gives_the_therapy_field()
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<Company>("000100000401", ("UserKey", "B1"), ("IsDefaultCompany", true));
                database.Insert<Company>("000100000402", ("UserKey", "B2"));
                database.Insert<sytevel.Core.bl.XPO.TZalravia.DI.Preferences>("000100000403", ("Company", "000100000402"), ("SupplierKey", "26"));
                database.Insert<Patient>("000100000070", ("Lastname", "Muster"));

                using (var unitOfWork = new XPUnitOfWork(database.DataLayer))
                {
                    var assistant = new NewInvoiceCaseAssistant2020(unitOfWork);
                    Assert.Equal("B1", assistant.Company.UserKey);
                    Assert.Equal(Heilmittelbereich.keiner, assistant.HeilmittelBereich);

                    assistant.Create(new NewInvoiceCaseParameter("0;000100000070;000100000402;;;false;false"));

                    Assert.Equal("Muster", assistant.Patient.Lastname);
                    Assert.Equal("B2", assistant.Company.UserKey);
                    Assert.Equal(Heilmittelbereich.Ergotherapie, assistant.HeilmittelBereich);
                }
            }
        }

        [Fact]
        public void Scanned_form_header_finds_the_active_patient_by_name_and_the_doctor_by_number_and_the_signature() => HmrClientDomain.Create<HeaderImport>().Run();

        /// <summary>Runs in the domain of <see cref="HmrClientDomain"/>: the form date is checked against the HMR 2020 start.</summary>
        public class HeaderImport : System.MarshalByRefObject
        {
            public void Run()
            {
                using (var database = new PracticeDatabase())
                {
                    database.Insert<Patient>("000100000070", ("Lastname", "Muster"), ("Firstname", "Anna Lena"), ("NormalizedLastname", "MUSTER"), ("NormalizedFirstname", "ANNALENA"), ("IsInactive", false));
                    database.Insert<Patient>("000100000071", ("Lastname", "Muster"), ("Firstname", "Anna Lena"), ("NormalizedLastname", "MUSTER"), ("NormalizedFirstname", "ANNALENA"), ("IsInactive", true));
                    database.Insert<MedicalDoctor>("000100000080", ("Lastname", "Arzt"), ("DoctorsNo", "123456789"), ("IsInactive", false));
                    string file = Path.Combine(database.Folder, "scan.xml");
                    File.WriteAllText(file, "<Dokument><Klassifikation>13</Klassifikation><RezeptKopf><Name>Muster</Name><Vorname>anna lena</Vorname>" +
                        "<Arztnummer>123456789</Arztnummer><Datum>2021-03-01</Datum></RezeptKopf><Unterschrift>Gefunden</Unterschrift></Dokument>");

                    using (var unitOfWork = new XPUnitOfWork(database.DataLayer))
                    {
                        var assistant = new NewInvoiceCaseAssistant2020(unitOfWork);
                        assistant.LoadFromFile(new FileInfo(file));
                        assistant.Import();

                        Assert.Equal("000100000070", assistant.Patient.UOID);
                        Assert.Equal("Anna Lena", assistant.Firstname);
                        Assert.Equal("000100000080", assistant.MedicalDoctor.UOID);
                        Assert.Equal(new System.DateTime(2021, 3, 1), assistant.CreationDate);
                        Assert.True(assistant.IsSigned);
                    }
                }
            }
        }
    }
}
