using System;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using sytevel.Tests.HMR;
using sytevel.Tests.TZalravia.Part1;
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
        public void Region_gives_the_east_or_west_federal_scope(RegionKey regionKey, ScopeKey expected)
        {
            Assert.Equal(expected, regionKey.GetStateLocation());
        }

        [Fact]
        public void North_rhine_westphalian_regions_share_one_state_scope()
        {
            Assert.Equal(ScopeKey.Nordrhein_Westfalen, RegionKey.Westfalen_Lippe.GetStateScope());
        }

        [Fact]
        public void Day_calculator_counts_calendar_days_or_the_working_days_of_the_company() => HmrClientDomain.Create<DayCount>().Run();

        /// <summary>Runs in the domain of <see cref="HmrClientDomain"/>: the holiday calendar comes from the service container.</summary>
        public class DayCount : MarshalByRefObject
        {
            public void Run()
            {
                using (var database = new PracticeDatabase())
                {
                    database.Insert<Company>("000100000401", ("UserKey", "B1"));
                    database.Insert<Preferences>("000100000402", ("Company", "000100000401"), ("Feiertagsgebiet", "DE02"));

                    using (var unitOfWork = new UnitOfWork(database.DataLayer))
                    {
                        var company = unitOfWork.GetObjectByKey<Company>("000100000401");
                        // Monday 27 May to Sunday 2 June 2024; Thursday 30 May is Corpus Christi in Bavaria.
                        var von = new DateTime(2024, 5, 27);
                        var bis = new DateTime(2024, 6, 2);

                        Assert.Equal(6, DayCalculator.WeekDays.Calculate(company, von, bis));
                        Assert.Equal(4, DayCalculator.WorkDays.Calculate(company, von, bis));
                    }
                }
            }
        }
    }
}
