using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Abstractions;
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

        [Fact]
        public void Search_function_is_registered_for_criteria_and_formatted_for_the_database()
        {
            FullTextSearch.RegisterFunctions();

            var criteria = (FunctionOperator)CriteriaOperator.Parse("Search(Name, 'must*')");
            Assert.Equal("Search", ((OperandValue)criteria.Operands[0]).Value);

            var function = (ICustomFunctionOperatorFormattable)CriteriaOperator.GetCustomFunction(FullTextSearch.FUNCTION_SEARCH);
            Assert.Equal("(to_tsvector('german', \"Name\") @@ to_tsquery('german', @p0))", function.Format(typeof(object), "\"Name\"", "@p0"));
            Assert.Throws<NotSupportedException>(() => function.Evaluate("Muster", "must*"));

            using (var unitOfWork = new XPUnitOfWork(InMemoryConnectionHelper.GetInMemoryDataLayer(new[] { typeof(Kunde) }, AutoCreateOption.DatabaseAndSchema)))
            {
                new Kunde(unitOfWork) { Name = "Mustermann" };
                Assert.ThrowsAny<Exception>(() => new XPQuery<Kunde>(unitOfWork).Where(k => FullTextSearch.Search(k.Name, "must*")).ToList());
            }
        }

        [Theory]
        [InlineData("must*", "must:*")]
        [InlineData("Max  Muster*", "Max & Muster:*")]
        [InlineData("a&b (c)", "ab & c")]
        [InlineData("", "")]
        public void Search_terms_are_turned_into_query_syntax(string searchTerm, string expected)
        {
            Assert.Equal(expected, FullTextSearch.FormatSearchTerm(null, searchTerm));
        }

        [Fact]
        public void Xpo_trace_follows_the_configuration()
        {
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["XpoSettings:IsTraceEnabled"] = "true" })
                .Build();
            var services = new ServiceCollection().AddLogging().AddXpoOptions(configuration).BuildServiceProvider();
            try
            {
                services.GetRequiredService<IXpoOptionsService>().Configure();

                var traceSwitch = (TraceSwitch)typeof(ConnectionProviderSql).GetField("xpoSwitch", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.Equal(TraceLevel.Info, traceSwitch.Level);
                Assert.NotNull(Trace.Listeners["xpo"]);
            }
            finally
            {
                Trace.Listeners.Remove("xpo");
            }
        }
    }
}
