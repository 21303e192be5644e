using System;
using System.IO;
using Advantage.Data.Provider;
using sytevel.Core.bl.XPO.KTR302;
using sytevel.Core.bl.XPO.KTR302.COM;
using sytevel.Core.bl.XPO.KTR302.Model.Enumerations;
using sytevel.Service.Core.Xpo.Ads.Enumerations;
using Xunit;

namespace sytevel.Tests.CoreBl
{
    /// <summary>A KTR302 free table (one SQLite file in a folder) with the row of one cost carrier.</summary>
    public class Ktr302LookupTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ktr-" + Guid.NewGuid().ToString("N"));
        private readonly Ktr302Controller controller;

        public Ktr302LookupTests()
        {
            Directory.CreateDirectory(folder);
            string table = Path.Combine(folder, "KTR302.DBF");
            File.WriteAllBytes(table, new byte[0]);
            using (var connection = new AdsConnection("Data Source=" + table))
            {
                connection.Open();
                new AdsCommand("CREATE TABLE KTR302 (BLAND VARCHAR(2), KVBEZIRK VARCHAR(4), ABRCODE VARCHAR(2), MEDIUM VARCHAR(1), IK VARCHAR(9), IK_KTR VARCHAR(9), "
                    + "IK_PAPIER VARCHAR(9), KURZBEZ VARCHAR(30), ISVKRP BIT, NAME_1 VARCHAR(40), STRASSE VARCHAR(30), PLZ VARCHAR(5), ORT VARCHAR(25), EMAIL VARCHAR(200));", connection).ExecuteNonQuery();
                var insert = new AdsCommand("INSERT INTO KTR302 VALUES ('12', '8301', '22', '4', :ik, :ik, :papier, 'AOK', :vkrp, 'AOK Nordost', 'Brandenburger Str. 72', '14467', 'Potsdam', :mail);", connection);
                insert.Parameters.Add(new AdsParameter(":ik", "108310400"));
                insert.Parameters.Add(new AdsParameter(":papier", "109910000"));
                insert.Parameters.Add(new AdsParameter(":vkrp", true));
                insert.Parameters.Add(new AdsParameter(":mail", "abrechnung@example.org"));
                insert.ExecuteNonQuery();
            }
            controller = new Ktr302Controller(folder, AdsServerType.LOCAL);
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void Lookups_answer_from_the_KTR302_table()
        {
            Assert.Equal("AOK Nordost" + Environment.NewLine + "Brandenburger Str. 72" + Environment.NewLine + "14467 Potsdam", controller.GetDeliveryAddressBlock("108310400"));
            Assert.Contains("'999999999'", controller.GetDeliveryAddressBlock("999999999", false));
            Assert.True(controller.CheckInstitutionNo("108310400", "108310400"));
            Assert.True(controller.GetInsuranceByInstitutionNo("108310400", out string paymaster, out string name));
            Assert.Equal("AOK", name);
            Assert.True(controller.VerifyKTR302(Bundesland.Brandenburg, Abrechnungscode.Krankengymnast_Physiotherapeut, KV_Bezirk.Brandenburg));
            Assert.False(controller.VerifyKTR302(Bundesland.Berlin, Abrechnungscode.Krankengymnast_Physiotherapeut, KV_Bezirk.Berlin));
            Assert.Equal("abrechnung@example.org", controller.GetRecipientEMail("108310400"));
            IDeliveryInstitution institution = controller.GetDeliveryInstitution("108310400");
            Assert.Equal("Potsdam", institution.City);
        }

        [Theory]
        [InlineData(Bundesland.Brandenburg, "109910000")]
        [InlineData(Bundesland.Berlin, "999999999")]
        public void Delivery_institution_falls_back_to_the_global_recipient(Bundesland bundesland, string expected)
        {
            Assert.Equal(expected, controller.GetDeliveryInstitutionNo("108310400", bundesland, Abrechnungscode.Krankengymnast_Physiotherapeut, KV_Bezirk.Brandenburg));
        }
    }
}
