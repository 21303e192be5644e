using System;
using System.IO;
using System.Xml.Linq;
using Advantage.Data.Provider;
using sytevel.Core.bl.EDI.TPMLA;
using sytevel.Core.bl.EDI.TPMLA.Model;
using sytevel.Core.bl.EDI.TPMLA.Tasks;
using sytevel.Core.bl.XPO.KTR302;
using sytevel.Core.bl.XPO.KTR302.Model.Enumerations;
using sytevel.Service.Core.Xpo.Ads.Enumerations;
using Xunit;

namespace sytevel.Tests.CoreBl
{
    public class Ktr302ImportTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ktrimport-" + Guid.NewGuid().ToString("N"));

        public Ktr302ImportTests() => Directory.CreateDirectory(Path.Combine(folder, "KTREDI"));

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Imports with TPMLA into the localizer's table one cost carrier (01 link to itself) whose paper receipts go
        /// to another institution (07 link).
        /// </summary>
        private void Import(Localizer localizer)
        {
            File.WriteAllText(Path.Combine(folder, "KTREDI", "AO05Q224.ke0"), "UNH+1+KOTR:02:001:KV'IDK+108310400+99+AOK+72101'NAM+01+AOK Nordost'"
                + "ANS+1+14467+Potsdam+Brandenburger Str. 72'VKG+01+108310400+00+99+9999+99'VKG+07+109910000+00+12+8301+22'UNT+7+1'");
            TPMLAInterface.Init(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TPMLA.exe"), localizer.DataFile, Path.Combine(folder, "KTREDI"), Path.Combine(folder, "MLA"));
            new ImportTask().Import(localizer);
        }

        [Fact]
        public void A_missing_localizer_is_imported_with_TPMLA_and_then_found()
        {
            var localizer = new Localizer
            {
                Bundesland = Bundesland.Brandenburg,
                KV_Bezirk = KV_Bezirk.Brandenburg,
                Abrechnungscode = Abrechnungscode.Krankengymnast_Physiotherapeut,
                DataFile = Path.Combine(folder, "KTR302.DBF"),
            };
            Assert.Equal("128301224", localizer.Value);

            Import(localizer);
            var controller = new Ktr302Controller(folder, AdsServerType.LOCAL);
            controller.RunIndexScript();

            Assert.Equal("109910000", controller.GetDeliveryInstitutionNo("108310400", Bundesland.Brandenburg, Abrechnungscode.Krankengymnast_Physiotherapeut, KV_Bezirk.Brandenburg));
            Assert.True(TPMLAInterface.CheckKtr302(localizer.Value, localizer.DataFile, out bool imported));
            Assert.False(imported);
        }

        /// <summary>
        /// Merge builds the master (setting Service.Edifact.TPMLA.TPMLADataFile, so it runs in a domain whose config
        /// file names it) from the per-code tables under KTR302; a second merge rebuilds it, appending nothing twice.
        /// </summary>
        [Fact]
        public void Merging_again_rebuilds_the_master_from_the_per_code_tables()
        {
            string master = Path.Combine(folder, "KTR302.DBF");
            var localizer = new Localizer { Bundesland = Bundesland.Brandenburg, KV_Bezirk = KV_Bezirk.Brandenburg, Abrechnungscode = Abrechnungscode.Krankengymnast_Physiotherapeut };
            localizer.DataFile = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "KTR302", "21")).FullName, "KTR302.DBF");
            Import(localizer);

            string configFile = Path.Combine(folder, "merge.config");
            new XDocument(new XElement("configuration", new XElement("appSettings", new XElement("add",
                new XAttribute("key", "Service.Edifact.TPMLA.TPMLADataFile"), new XAttribute("value", master))))).Save(configFile);
            AppDomain domain = AppDomain.CreateDomain("merge", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile });
            try
            {
                var merge = (MergeTwice)domain.CreateInstanceAndUnwrap(typeof(MergeTwice).Assembly.FullName, typeof(MergeTwice).FullName);
                merge.Run();
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            using (var connection = new AdsConnection("Data Source=" + folder))
            {
                connection.Open();
                Assert.Equal(1L, Convert.ToInt64(new AdsCommand("SELECT COUNT(*) FROM KTR302;", connection).ExecuteScalar()));
            }
        }

        public class MergeTwice : MarshalByRefObject
        {
            public void Run()
            {
                new ImportTask().Merge();
                new ImportTask().Merge();
            }
        }

        [Theory]
        [InlineData("008301224")]
        [InlineData("120100224")]
        [InlineData("128301054")]
        [InlineData("998301224")]
        public void A_localizer_part_without_its_enum_member_is_refused(string localizer)
        {
            Assert.Throws<ArgumentException>(() => TPMLAInterface.CheckKtr302(localizer, Path.Combine(folder, "KTR302.DBF"), out bool imported));
        }
    }
}
