using System;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Service.Core.Xpo.Ads.Enumerations;
using Xunit;

namespace sytevel.Tests.TZalravia.Part1
{
    /// <summary>
    /// The insurer register import. Its passes write into the practice database through the
    /// process's default TZalravia data layer (CurrentDatabase), which cannot be opened here (hidden
    /// ADS accounts), so pass 1 is followed through its checks of the register localizer up to the
    /// point where it asks for that data layer, before TPMLA is started.
    /// </summary>
    public class InsurerImportTests
    {
        [Theory]
        [InlineData("1", "0101", "22", "Bundesland")]
        [InlineData("01", "0199", "22", "KV-Bezirk")]
        [InlineData("01", "0101", "00", "Abrechnungscode")]
        [InlineData("01", "0101", "22", "TZalraviaDataLayer")]
        public void Pass_one_takes_a_state_district_and_billing_code_of_the_register_then_asks_for_the_practice_data_layer(string bundesland, string kvBezirk, string abrechnungscode, string stop)
        {
            var import = new ImportInsuranceStructure(AppDomain.CurrentDomain.BaseDirectory, AdsServerType.LOCAL) { KTR302FileName = "KTR.DAT" };

            var exception = Assert.ThrowsAny<Exception>(() => import.ImportPass1(bundesland, kvBezirk, abrechnungscode));

            Assert.Contains(stop, exception.Message);
        }
    }
}
