using System;
using System.IO;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DB;
using Xunit;

namespace sytevel.Tests.TZalravia.Part1
{
    public class StorageTests : IDisposable
    {
        private readonly PracticeDatabase database = new PracticeDatabase();

        public void Dispose() => database.Dispose();

        /// <summary>
        /// Only the rooted-path half: the WORK folder of relative names and SaveToFile come from
        /// the practice data layer's configuration.
        /// </summary>
        [Fact]
        public void A_storage_takes_the_bytes_of_a_file_named_by_its_full_path()
        {
            database.Insert<Storage>("000100000080");
            string file = Path.Combine(database.Folder, "Befund.pdf");
            File.WriteAllBytes(file, new byte[] { 37, 80, 68, 70 });
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var storage = unitOfWork.GetObjectByKey<Storage>("000100000080");
                storage.SaveToStorage(file);
                Assert.Equal(new byte[] { 37, 80, 68, 70 }, storage.Data);
            }
        }
    }
}
