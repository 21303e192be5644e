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
        /// Only rooted paths: the WORK folder of relative names, of SaveToFile and of
        /// VersionInfo.Verify comes from the configuration of the practice data layer, which cannot
        /// be opened here. A missing file is only logged and the stored bytes stay.
        /// </summary>
        [Theory]
        [InlineData(true, new byte[] { 37, 80, 68, 70 })]
        [InlineData(false, new byte[] { 1, 2 })]
        public void A_storage_takes_the_bytes_of_a_file_named_by_its_full_path_and_keeps_its_own_without_one(bool present, byte[] stored)
        {
            database.Insert<Storage>("000100000080", ("Data", new byte[] { 1, 2 }));
            string file = Path.Combine(database.Folder, "Befund.pdf");
            if (present)
            {
                File.WriteAllBytes(file, new byte[] { 37, 80, 68, 70 });
            }
            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var storage = unitOfWork.GetObjectByKey<Storage>("000100000080");
                storage.SaveToStorage(file);
                Assert.Equal(stored, storage.Data);
            }
        }
    }
}
