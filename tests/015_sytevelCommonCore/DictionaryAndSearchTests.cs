using System;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Core.Xpo.Search;
using sytevel.Tests.CommonCore.Model;
using Xunit;

namespace sytevel.Tests.CommonCore
{
    public class DictionaryAndSearchTests
    {
        private static Type[] ClassTypes(XPDictionary dictionary) => dictionary.Classes.Select(c => c.ClassType).ToArray();

        [Fact]
        public void Dictionaries_collect_by_type_list_namespace_attribute_and_assembly()
        {
            Assert.Contains(typeof(Kunde), ClassTypes(XPReflectionDictionary.GetDictionary(new[] { typeof(Kunde) })));

            var byNamespace = ClassTypes(XPReflectionDictionary.GetDictionary(typeof(Kunde), false));
            Assert.Contains(typeof(Kunde), byNamespace);
            Assert.Contains(typeof(SearchResultEntity), byNamespace);
            Assert.DoesNotContain(typeof(Diagnose), byNamespace);

            var byAttribute = ClassTypes(XPReflectionDictionary.GetDictionary<Stammdatum, InMemoryEntityAttribute>());
            Assert.Contains(typeof(Diagnose), byAttribute);
            Assert.DoesNotContain(typeof(Kunde), byAttribute);

            var byAssembly = XPReflectionDictionary.GetDictionary(new[] { typeof(Kunde).Assembly });
            Assert.Contains(typeof(Kunde), ClassTypes(byAssembly));
            Assert.DoesNotContain(typeof(Diagnose), ClassTypes(byAssembly));
            Assert.Equal(typeof(Kunde), byAssembly.QueryClassInfo("AnderesAssembly", typeof(Kunde).FullName).ClassType);

            var objectTypes = XPReflectionDictionary.GetXPObjectTypeTableDictionary();
            Assert.Equal("DBObjectType", objectTypes.GetClassInfo(typeof(DevExpress.Xpo.XPObjectType)).TableName);
            Assert.Contains(typeof(sytevel.Common.Core.Xpo.DB.XPObjectType), ClassTypes(objectTypes));
        }
    }
}
