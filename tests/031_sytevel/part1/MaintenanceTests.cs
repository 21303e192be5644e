using System;
using System.IO;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Moq;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Xml;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.Database.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Core.bl.XPO.TZalravia.OF;
using sytevel.Service.Core.Xpo.Ads;
using Xunit;

namespace sytevel.Tests.TZalravia.Part1
{
    /// <summary>
    /// Database maintenance tasks on a practice database made in the test. Tasks that work on the
    /// process's default XPO data layer get the practice database as that default, as the program
    /// sets its data layer; the defaults are given back afterwards.
    /// </summary>
    public class MaintenanceTests : IDisposable
    {
        private readonly PracticeDatabase database = new PracticeDatabase();

        public void Dispose() => database.Dispose();

        private IAccountInfo Account => Mock.Of<IAccountInfo>(a => a.Registration == "12345"
            && a.ConfigurationSettings == Mock.Of<IConfigurationSettings>(s => s.GetDatabaseDirectory() == database.Folder && s.GetDatabaseServerType() == 1));

        private void OnDefaultDataLayer(Action task)
        {
            IDataLayer dataLayer = XpoDefault.DataLayer;
            XpoDefault.DataLayer = database.DataLayer;
            try
            {
                task();
            }
            finally
            {
                XpoDefault.DataLayer = dataLayer;
            }
        }

        /// <summary>
        /// The application's database version (configured "7.28") splits into major and minor; the
        /// check then opens the TPBCL dictionary with its hidden ADS account and stops there.
        /// </summary>
        [Fact]
        public void Database_verification_compares_with_version_7_28_and_opens_the_dictionary_with_the_hidden_account()
        {
            var verify = new DBVerify();

            Assert.Equal((7, 28, 7, 28), (verify.TPBCL_DDVersionMajor, verify.TPBCL_DDVersionMinor, verify.XMIG_DDVersionMajor, verify.XMIG_DDVersionMinor));
            Assert.Throws<NotSupportedException>(() => verify.Execute(Account));
        }

        /// <summary>
        /// An update script "F&lt;from&gt;T&lt;to&gt;" must leave the dictionary at least at its target
        /// version, compared by major version first and by minor version only within the same major.
        /// </summary>
        [Theory]
        [InlineData("F727T728", 8, 1, false)]
        [InlineData("F728T801", 8, 0, true)]
        [InlineData("F728T801", 7, 30, true)]
        public void An_update_script_must_reach_the_version_its_name_gives(string name, int major, int minor, bool refused)
        {
            string file = Path.Combine(database.Folder, name + ".SQL");
            File.WriteAllText(file, $"-- #UpdateScript\nSELECT 1;\nEXECUTE PROCEDURE sp_ModifyDatabase('VERSION_MAJOR', '{major}');\nEXECUTE PROCEDURE sp_ModifyDatabase('VERSION_MINOR', '{minor}');");

            using (var script = new DBUpdateSchemaScriptFile(AdsConnectionHelper.GetAdsSimpleDataLayer(database.ConnectionString, AutoCreateOption.DatabaseAndSchema), null))
            {
                script.ReadScriptFile(file);
                Exception exception = Record.Exception(() => script.ExecuteScript());

                Assert.Equal((major, minor), (script.DataLayer.DDVersionMajor, script.DataLayer.DDVersionMinor));
                Assert.Equal(refused, exception?.InnerException?.Message.Contains("erwartet") == true);
            }
        }

        /// <summary>
        /// A schema update is refused while another workstation runs one or after one failed on
        /// another workstation (status file in the log folder); otherwise it counts the stations
        /// still signed in, which opens the dictionary with the hidden ADS account and stops there.
        /// </summary>
        [Theory]
        [InlineData(UpdateSchemaStatus.Active, "PRAXIS-2", "zur Zeit eine Strukturanpassung")]
        [InlineData(UpdateSchemaStatus.Failed, "PRAXIS-2", "ist ein Fehler aufgetreten")]
        [InlineData(UpdateSchemaStatus.Failed, null, null)]
        public void A_schema_update_waits_for_other_workstations(UpdateSchemaStatus status, string clientName, string refusal)
        {
            XmlHelper.XmlSerialize(new DBUpdateSchemaStatus { ClientName = clientName ?? Environment.MachineName, UserName = "praxis", Status = status }, Path.Combine(database.Folder, "DBUpdateSchemaStatus.xml"));
            using (var update = new DBUpdateSchema(Account, database.Folder, database.ConnectionString, database.Dictionary, "DATA", DatabaseType.TPBCL, 7, 27, 7, 28))
            {
                Exception exception = Record.Exception(() => update.VerifyUpdateSchemaStatus());

                if (refusal == null)
                {
                    Assert.IsType<NotSupportedException>(exception);
                }
                else
                {
                    Assert.Contains(refusal, exception.Message);
                }
            }
        }

        /// <summary>
        /// A prescription image of a patient's case left without a folder is put back into the
        /// patient's prescription folder; deductions left without a folder are filed into the import
        /// folder of the YOUCASH agent under their receipt number, with or without a suffix after a
        /// dash. (Removing orphaned empty folders
        /// afterwards deletes entities, whose deletion rules ask the practice data layer for its
        /// locations; there are none here.)
        /// </summary>
        [Fact]
        public void Invalid_image_links_are_repaired()
        {
            database.Insert<Patient>("000100000001", ("Lastname", "Muster"), ("Cabinet", "000100000002"));
            database.Insert<RootFolder>("000100000002", ("Parent", "000100000001"));
            database.Insert<Folder>("000100000003", ("Caption", "Verordnungen"), ("Parent", "000100000002"));
            database.Insert<DocumentFile>("000100000004", ("Caption", "Rezept"));
            database.Insert<SimpleTransitCase>("000100000005", ("Patient", "000100000001"), ("Image", "000100000004"));
            database.Insert<ReadOnlyInstitution>("000100000010", ("UserKey", "YOUCASH%"), ("Cabinet", "000100000011"));
            database.Insert<RootFolder>("000100000011", ("Parent", "000100000010"));
            database.Insert<Folder>("000100000012", ("Caption", "Import"), ("Parent", "000100000011"));
            database.Insert<DocumentFile>("000100000020", ("Caption", "13028110-218"));
            database.Insert<DocumentFile>("000100000021", ("Caption", "13028111"));

            OnDefaultDataLayer(() => new DBUpdateInvalidImageLinks().Execute());

            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                Assert.Equal("000100000003", unitOfWork.GetObjectByKey<DocumentFile>("000100000004").Parent?.UOID);
                var deduction = unitOfWork.GetObjectByKey<DocumentFile>("000100000020");
                Assert.Equal(("000100000012", "Korrekturmitteilung", "13028110"), (deduction.Parent?.UOID, deduction.Caption, deduction.UserKey));
                var withoutDash = unitOfWork.GetObjectByKey<DocumentFile>("000100000021");
                Assert.Equal(("000100000012", "Korrekturmitteilung", "13028111"), (withoutDash.Parent?.UOID, withoutDash.Caption, withoutDash.UserKey));
            }
        }

        /// <summary>
        /// A scanned file named "&lt;last name&gt; &lt;first name&gt; &lt;date&gt;" is matched to its
        /// patient (names compared without blanks and case) and filed as a new document in the
        /// patient's prescription folder; the new document needs a UOID from the licence seat, so
        /// the import stops there and the file stays in place.
        /// </summary>
        [Fact]
        public void Document_import_finds_the_patient_of_a_file_and_stops_at_the_new_documents_UOID()
        {
            database.Insert<Patient>("000100000010", ("Lastname", "Muster"), ("Firstname", "Anna"), ("Cabinet", "000100000011"));
            database.Insert<RootFolder>("000100000011", ("Parent", "000100000010"));
            database.Insert<Folder>("000100000012", ("Caption", "Verordnungen"), ("Parent", "000100000011"));
            string scans = Directory.CreateDirectory(Path.Combine(database.Folder, "SCAN")).FullName;
            string file = Path.Combine(scans, "muster anna 03.05.2021.pdf");
            File.WriteAllText(file, "%PDF-1.4");

            var exception = Assert.ThrowsAny<Exception>(() => new DBImportDocuments().Execute(database.DataLayer, Path.Combine(scans, "*.pdf")));

            Assert.Contains("ungültiger DataLayer", exception.GetBaseException().Message);
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void Document_import_run_a_second_time_reads_the_patients_again()
        {
            database.Insert<Patient>("000100000010", ("Lastname", "Muster"), ("Firstname", "Anna"), ("Cabinet", "000100000011"));
            database.Insert<RootFolder>("000100000011", ("Parent", "000100000010"));
            database.Insert<Folder>("000100000012", ("Caption", "Verordnungen"), ("Parent", "000100000011"));
            string scans = Directory.CreateDirectory(Path.Combine(database.Folder, "SCAN")).FullName;
            File.WriteAllText(Path.Combine(scans, "muster anna 03.05.2021.pdf"), "%PDF-1.4");
            var import = new DBImportDocuments();
            Assert.ThrowsAny<Exception>(() => import.Execute(database.DataLayer, Path.Combine(scans, "*.pdf")));

            var exception = Assert.ThrowsAny<Exception>(() => import.Execute(database.DataLayer, Path.Combine(scans, "*.pdf")));

            Assert.Contains("ungültiger DataLayer", exception.GetBaseException().Message);
        }

        /// <summary>
        /// The probe queries of cash-payment cases of the test institution run on the practice
        /// database (they need one booked case to order and prefetch).
        /// </summary>
        [Fact]
        public void The_test_queries_run_on_the_practice_database()
        {
            database.Insert<Company>("000100000010", ("UserKey", "PHY"), ("IsDefaultCompany", true), ("InstitutionNo", "991234561"));
            database.Insert<Invoice>("000100000020", ("Company", "000100000010"), ("ClearingDate", DateTime.Today));
            database.Insert<SimpleTransitCase>("000100000030", ("Company", "000100000010"), ("Invoice", "000100000020"), ("IsYouCASH", true), ("Flowstate", (int)Flowstate.Invoiced), ("RecordNo", "000001"));
            var query = new DBTestQuery();

            OnDefaultDataLayer(query.Execute);

            Assert.Equal(DateTime.Today, query.DeadlineDate);
        }

        [Fact]
        public void The_test_queries_run_on_a_practice_database_without_booked_cases()
        {
            database.Insert<Company>("000100000010", ("UserKey", "PHY"), ("IsDefaultCompany", true), ("InstitutionNo", "991234561"));
            var query = new DBTestQuery();

            OnDefaultDataLayer(query.Execute);

            Assert.Equal(DateTime.Today, query.DeadlineDate);
        }
    }
}
