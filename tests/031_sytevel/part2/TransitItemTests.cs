using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Tests.TZalravia.Part1;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// Carrying the open balance of a transit item to a follow-up case.
    /// </summary>
    public class TransitItemTests
    {
        [Fact]
        public void Carrying_again_adds_to_the_item_already_carried_to_the_follow_up_case()
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<SimpleTransitCase>("000100000101");
                database.Insert<SimpleTransitCase>("000100000102");
                database.Insert<TransitItem>("000100000111", ("InvoiceCase", "000100000101"), ("CalculationMode", (int)TransitItemCalculationMode.Auslagen),
                    ("Amount", 100m), ("Total", 100m), ("Received", 60m), ("Balance", 40m));
                database.Insert<TransitItem>("000100000112", ("InvoiceCase", "000100000102"), ("CarriedFrom", "000100000111"),
                    ("CalculationMode", (int)TransitItemCalculationMode.Auslagen), ("Amount", 10m), ("Received", 0m));

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var item = unitOfWork.GetObjectByKey<TransitItem>("000100000111");
                    var followUp = unitOfWork.GetObjectByKey<SimpleTransitCase>("000100000102");

                    item.Carry(followUp);

                    var carried = Assert.Single(followUp.TransitItemSet);
                    Assert.Equal(50m, carried.Amount);
                    Assert.Equal(0m, item.Balance);
                }
            }
        }
    }
}
