using System;
using System.IO;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Search;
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

        [Fact]
        public void Search_terms_are_put_into_the_query_syntax_before_the_select_reaches_the_database()
        {
            FullTextSearch.RegisterFunctions();
            var layer = new DBDataLayer(new ReflectionDictionary(), new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema), null);
            var search = (FunctionOperator)CriteriaOperator.Parse("Search(Name, 'Max  must*')");

            layer.SelectData(new SelectStatement(new DBTable("Kunde"), "N0") { Condition = search });

            Assert.Equal("Max & must:*", ((OperandValue)search.Operands[2]).Value);
        }
    }
}
