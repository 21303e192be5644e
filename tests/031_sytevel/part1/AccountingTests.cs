using System;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.AI;
using Xunit;

namespace sytevel.Tests.TZalravia.Part1
{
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
    }
}
