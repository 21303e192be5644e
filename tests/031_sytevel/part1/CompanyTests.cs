using System;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Tests.HMR;
using Xunit;

namespace sytevel.Tests.TZalravia.Part1
{
    public class CompanyTests : IDisposable
    {
        private readonly PracticeDatabase database = new PracticeDatabase();

        public void Dispose() => database.Dispose();

        /// <summary>
        /// The holiday calendar comes from the practice services, whose container is built from the
        /// configuration folder (see <see cref="HmrClientDomain"/>); the company's DI preferences name
        /// its holiday region.
        /// </summary>
        [Fact]
        public void A_company_keeps_the_holidays_and_working_days_of_its_holiday_region() => HmrClientDomain.Create<Calendar>().Run();

        public class Calendar : MarshalByRefObject
        {
            public void Run()
            {
                using (var database = new PracticeDatabase())
                {
                    database.Insert<Company>("000100000010", ("UserKey", "BAY"));
                    database.Insert<Preferences>("000100000011", ("Company", "000100000010"), ("Feiertagsgebiet", "DE02"));
                    database.Insert<Company>("000100000020", ("UserKey", "HES"));
                    database.Insert<Preferences>("000100000021", ("Company", "000100000020"), ("Feiertagsgebiet", "DE03"));
                    database.Insert<Company>("000100000030", ("UserKey", "NON"));
                    database.Insert<Preferences>("000100000031", ("Company", "000100000030"), ("Feiertagsgebiet", "0000"));
                    database.Insert<Company>("000100000040", ("UserKey", "OHNE"));

                    using (var unitOfWork = new UnitOfWork(database.DataLayer))
                    {
                        var bayern = unitOfWork.GetObjectByKey<Company>("000100000010");
                        var hessen = unitOfWork.GetObjectByKey<Company>("000100000020");
                        var epiphany = new DateTime(2025, 1, 6);

                        Assert.True(bayern.IsFeiertag(epiphany));
                        Assert.False(hessen.IsFeiertag(epiphany));
                        Assert.Equal("Heilige Drei Könige", bayern.GetFeiertagsName(epiphany));
                        Assert.Equal(string.Empty, hessen.GetFeiertagsName(epiphany));
                        // Monday 6th to Sunday 12th January 2025.
                        Assert.Equal(4, bayern.GetAnzahlArbeitsTageByZeitraum(epiphany, epiphany.AddDays(6)));
                        Assert.Equal(5, hessen.GetAnzahlArbeitsTageByZeitraum(epiphany, epiphany.AddDays(6)));

                        var noRegion = unitOfWork.GetObjectByKey<Company>("000100000030");
                        Assert.False(noRegion.IsFeiertag(new DateTime(2025, 1, 1)));
                        Assert.Equal(0, noRegion.GetAnzahlArbeitsTageByZeitraum(epiphany, epiphany.AddDays(6)));

                        Assert.ThrowsAny<Exception>(() => unitOfWork.GetObjectByKey<Company>("000100000040").IsFeiertag(epiphany));
                    }
                }
            }
        }

        [Fact]
        public void The_default_company_is_the_flagged_one_or_the_first_and_a_company_is_managed_as_its_preferences_say()
        {
            database.Insert<Company>("000100000010", ("UserKey", "PHY"));
            database.Insert<Company>("000100000020", ("UserKey", "RSV"), ("IsDefaultCompany", false));
            database.Insert<CompanyPreferences>("000100000021", ("Company", "000100000020"), ("ManagingCompany", "000100000010"));

            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var physio = unitOfWork.GetObjectByKey<Company>("000100000010");
                var rsv = unitOfWork.GetObjectByKey<Company>("000100000020");

                Assert.Null(Company.GetDefaultCompany(unitOfWork));
                Assert.NotNull(Company.GetDefaultCompany(unitOfWork, useFirstAsFallBack: true));
                Assert.Same(physio, rsv.GetManagingCompany());
                Assert.Same(physio, physio.GetManagingCompany());

                rsv.IsDefaultCompany = true;
                unitOfWork.CommitChanges();
                Assert.Same(rsv, Company.GetDefaultCompany(unitOfWork));
            }
        }
    }
}
