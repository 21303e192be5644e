using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using Xunit;
using Heilmittelbereich = sytevel.Model.Data.Abstractions.Kartei.Enumerations.Heilmittelbereich;

namespace sytevel.Tests.TZalravia.Components
{
    public class EnumHelperTests
    {
        [Theory]
        [InlineData(SupplierKey.Masseur_Badebetrieb, Heilmittelbereich.Physiotherapie)]
        [InlineData(SupplierKey.Sonstige_Sprachtherapeut, Heilmittelbereich.Logopaedie)]
        [InlineData(SupplierKey.Med_Fusspfleger, Heilmittelbereich.Podologie)]
        [InlineData(SupplierKey.Ergotherapeut, Heilmittelbereich.Ergotherapie)]
        public void Supplier_code_gives_the_therapy_field_of_its_group(SupplierKey supplierKey, Heilmittelbereich expected)
        {
            Assert.Equal(expected, supplierKey.GetHeilmittelBereich());
        }

        [Theory]
        [InlineData(RegionKey.Berlin_Ost, ScopeKey.Bundeseinheitlich_Ost)]
        [InlineData(RegionKey.Berlin_West, ScopeKey.Bundeseinheitlich_West)]
        [InlineData(RegionKey.Thueringen, ScopeKey.Bundeseinheitlich_Ost)]
        public void Region_gives_the_east_or_west_federal_scope(RegionKey regionKey, ScopeKey expected)
        {
            Assert.Equal(expected, regionKey.GetStateLocation());
        }

        [Theory]
        [InlineData(RegionKey.Nordrhein)]
        [InlineData(RegionKey.Westfalen_Lippe)]
        [InlineData(RegionKey.Lippe)]
        public void North_rhine_westphalian_regions_share_one_state_scope(RegionKey regionKey)
        {
            Assert.Equal(ScopeKey.Nordrhein_Westfalen, regionKey.GetStateScope());
        }
    }
}
