using System;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.AI;
using sytevel.Core.bl.XPO.TZalravia.AI.Enumerations;
using Company = sytevel.Core.bl.XPO.TZalravia.DI.Company;
using Xunit;

namespace sytevel.Tests.TZalravia.Part1
{
    /// <summary>
    /// The accounting interface itself (SetCompany, CreateHeader, AddRecord) is a practice entity:
    /// its construction draws a UOID from the licence seat of the practice data layer, which cannot
    /// be opened here. The company's accounting preferences it numbers headers with are tested.
    /// </summary>
    public class AccountingTests : IDisposable
    {
        private readonly PracticeDatabase database = new PracticeDatabase();

        public void Dispose() => database.Dispose();

        [Fact]
        public void The_transfer_date_of_an_accounting_header_is_kept_on_the_24_hour_clock()
        {
            database.Insert<AccountingHeader>("000100000001", ("TransferDateAsString", "20240305143000"));

            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var header = unitOfWork.GetObjectByKey<AccountingHeader>("000100000001");
                Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), header.TransferDate);

                header.TransferDate = new DateTime(2024, 3, 6, 17, 5, 9);
                Assert.Equal(new DateTime(2024, 3, 6, 17, 5, 9), header.TransferDate);
            }
        }

        [Theory]
        [InlineData(Direction.Export, 41, 42)]
        [InlineData(Direction.Export, 999999, 1)]
        [InlineData(Direction.Import, 7, 8)]
        public void Accounting_headers_of_a_company_are_numbered_per_direction_and_wrap_after_six_digits(Direction direction, int last, int next)
        {
            database.Insert<Company>("000100000002");
            database.Insert<Preferences>("000100000003", ("Company", "000100000002"),
                ("NextExportHeaderNo", direction == Direction.Export ? last : 5), ("NextImportHeaderNo", direction == Direction.Import ? last : 5));

            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var preferences = Preferences.GetPreferences(unitOfWork, unitOfWork.GetObjectByKey<Company>("000100000002"));
                Assert.Equal(next, preferences.GetNextHeaderNo(direction));
            }
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var stored = unitOfWork.GetObjectByKey<Preferences>("000100000003");
                Assert.Equal((next, 5), direction == Direction.Export ? (stored.NextExportHeaderNo, stored.NextImportHeaderNo) : (stored.NextImportHeaderNo, stored.NextExportHeaderNo));
            }
        }
    }
}
