using System;
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using sytevel.Tests.TZalravia.Part1;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// The price list of a price group for a date and a company: the newest list valid on its
    /// separation date; a company's own list counts for that company only.
    /// </summary>
    public class PriceListSelectionTests
    {
        private static void Fill(PracticeDatabase database)
        {
            database.Insert<Group>("000100000300", ("UserKey", "PRIV"), ("IsPrivateGroup", true));
            database.Insert<Company>("000100000301", ("UserKey", "B1"));
            database.Insert<Company>("000100000302", ("UserKey", "B2"));
            database.Insert<Preferences>("000100000303", ("Company", "000100000301"), ("SupplierKey", "22"), ("RegionKey", "00"));
            database.Insert<Preferences>("000100000304", ("Company", "000100000302"), ("SupplierKey", "22"), ("RegionKey", "00"));
            database.Insert<PriceList>("000100000311", ("Group", "000100000300"), ("Currency", "EUR"), ("ScopeKey", "00"), ("IsInactive", false),
                ("ValidFrom", new DateTime(2023, 1, 1)), ("Separation", (int)Separation.PriceDate));
            database.Insert<PriceList>("000100000312", ("Group", "000100000300"), ("Currency", "EUR"), ("ScopeKey", "00"), ("IsInactive", false),
                ("ValidFrom", new DateTime(2024, 1, 1)), ("Separation", (int)Separation.PriceDate));
            database.Insert<PriceList>("000100000313", ("Group", "000100000300"), ("Currency", "EUR"), ("ScopeKey", "00"), ("IsInactive", false),
                ("ValidFrom", new DateTime(2023, 7, 1)), ("Separation", (int)Separation.PriceDate), ("Company", "000100000301"));
        }

        [Theory]
        [InlineData("2023-03-01", "000100000302", "000100000311")]
        [InlineData("2024-02-01", "000100000302", "000100000312")]
        [InlineData("2023-08-01", "000100000302", "000100000311")]
        [InlineData("2023-08-01", "000100000301", "000100000313")]
        public void Newest_list_valid_on_the_date_is_chosen_for_the_company(string date, string company, string expected)
        {
            using (var database = new PracticeDatabase())
            {
                Fill(database);

                using (var unitOfWork = new XPUnitOfWork(database.DataLayer))
                {
                    var group = unitOfWork.GetObjectByKey<Group>("000100000300");
                    var day = DateTime.Parse(date);

                    PriceList priceList = group.GetPriceList(day, day, day, day, unitOfWork.GetObjectByKey<Company>(company), Currency.EUR);

                    Assert.Equal(expected, priceList.UOID);
                }
            }
        }

        [Fact]
        public void List_is_chosen_for_a_group_read_in_a_nested_unit_of_work()
        {
            using (var database = new PracticeDatabase())
            {
                Fill(database);

                using (var unitOfWork = new XPUnitOfWork(database.DataLayer))
                using (NestedUnitOfWork nested = unitOfWork.BeginNestedUnitOfWork())
                {
                    var day = new DateTime(2023, 8, 1);

                    PriceList priceList = nested.GetObjectByKey<Group>("000100000300").GetPriceList(day, day, day, day, nested.GetObjectByKey<Company>("000100000301"), Currency.EUR);

                    Assert.Equal("000100000313", priceList.UOID);
                }
            }
        }

        [Fact]
        public void Legacy_program_gets_the_link_reference_of_the_chosen_list()
        {
            using (var database = new PracticeDatabase())
            {
                Fill(database);

                using (var unitOfWork = new XPUnitOfWork(database.DataLayer))
                {
                    var group = unitOfWork.GetObjectByKey<Group>("000100000300");

                    Assert.Equal("\u00ff42      000100000313", group.GetPriceListReference("2023-08-01;;;2023-08-01;000100000301;EUR"));
                }
            }
        }
    }
}
