using System;
using System.IO;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo;
using sytevel.Service.Core.Xpo;
using Xunit;

namespace sytevel.Tests.ServiceCore
{
    public class XmlDataLayerTests : IDisposable
    {
        /// <summary>
        /// XmlDataLayer is a base for services' layers; this one adds nothing.
        /// </summary>
        private class ItemXmlDataLayer : XmlDataLayer
        {
            public ItemXmlDataLayer(FileInfo file)
                : base(XPReflectionDictionary.GetDictionary(new[] { typeof(ServiceTestItem) }), new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema), file, null)
            {
            }
        }

        private readonly FileInfo file = new FileInfo(Path.Combine(Path.GetTempPath(), "sytevel-028-" + Guid.NewGuid().ToString("N") + ".xml"));

        public void Dispose()
        {
            file.Delete();
        }

        private static string Store(XmlDataLayer layer, string name)
        {
            using (UnitOfWork unitOfWork = layer.GetUnitOfWork())
            {
                var item = new ServiceTestItem(unitOfWork) { Name = name };
                unitOfWork.CommitChanges();
                return item.Identity;
            }
        }

        [Fact]
        public void Commits_are_saved_and_only_a_newer_file_is_reloaded()
        {
            var layer = new ItemXmlDataLayer(file);
            string first = Store(layer, "first");

            Assert.True(File.Exists(file.FullName));
            Assert.False(layer.ReLoad());

            // Another layer on the same file saves later: its store holds only its own object.
            string second = Store(new ItemXmlDataLayer(new FileInfo(file.FullName)), "second");
            File.SetLastWriteTime(file.FullName, DateTime.Now.AddMinutes(1));

            Assert.True(layer.ReLoad());
            using (UnitOfWork unitOfWork = layer.GetUnitOfWork())
            {
                Assert.Equal("second", unitOfWork.GetObjectByKey<ServiceTestItem>(second).Name);
                Assert.Null(unitOfWork.GetObjectByKey<ServiceTestItem>(first));
            }
        }
    }
}
