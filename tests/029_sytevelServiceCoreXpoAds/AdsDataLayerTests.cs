using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using Advantage.Data.Provider;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Abstractions;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Extensions;
using sytevel.Service.Core.Xpo.Ads;
using sytevel.Service.Core.Xpo.Ads.Enumerations;
using sytevel.Service.Core.Xpo.Extensions;
using Xunit;

namespace sytevel.Tests.Ads
{
    [Persistent("ADSPATIENT")]
    public class AdsTestPatient : DBEntity
    {
        public AdsTestPatient(Session session) : base(session) { }

        private string name;
        [Size(40), Persistent("NAME1")]
        public string Name { get => name; set => SetPropertyValue(nameof(Name), ref name, value); }

        private int visits;
        public int Visits { get => visits; set => SetPropertyValue(nameof(Visits), ref visits, value); }
    }

    /// <summary>Each test works on its own data dictionary in a temporary folder.</summary>
    public class AdsDataLayerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ads-" + Guid.NewGuid().ToString("N"));
        private readonly string dictionary;

        public AdsDataLayerTests()
        {
            Directory.CreateDirectory(folder);
            dictionary = Path.Combine(folder, "TPBCL.ADD");
            File.WriteAllBytes(dictionary, new byte[0]);
        }

        public void Dispose() => Directory.Delete(folder, true);

        private SecureString Connect(string dataSource)
        {
            using (var info = new AdsConnectionInfo { DataSource = dataSource, UserID = "praxis", Password = "geheim".ToSecureString(), ServerType = AdsServerType.LOCAL })
            {
                Assert.True(info.AdsTryConnect(out SecureString connectionString));
                return connectionString;
            }
        }

        private IAdsDataLayer Layer(bool simple)
        {
            SecureString connectionString = Connect(dictionary);
            return simple
                ? (IAdsDataLayer)AdsConnectionHelper.GetAdsSimpleDataLayer(connectionString, AutoCreateOption.DatabaseAndSchema)
                : AdsConnectionHelper.GetAdsDataLayer(connectionString, typeof(AdsTestPatient).Assembly, AutoCreateOption.DatabaseAndSchema);
        }

        private static string AddPatient(IAdsDataLayer layer, string name, int visits)
        {
            using (var unitOfWork = new UnitOfWork(layer))
            {
                var patient = new AdsTestPatient(unitOfWork) { Name = name, Visits = visits };
                unitOfWork.CommitChanges();
                return patient.Identity;
            }
        }

        [Fact]
        public void AdsTryConnect_returns_the_connection_string_or_fails_for_a_missing_data_source_or_user()
        {
            SecureString connectionString = Connect(dictionary);
            Assert.Equal(dictionary, AdsConnectionInfo.GetValueFromConnectionString(connectionString.ToUnsecureString(), "Data Source"));
            Assert.Equal("LOCAL", AdsConnectionInfo.GetValueFromConnectionString(connectionString.ToUnsecureString(), "ServerType"));
            Assert.DoesNotContain("geheim", AdsConnectionInfo.GetConnectionStringWithoutPassword(connectionString));

            var missing = new AdsConnectionInfo { DataSource = Path.Combine(folder, "XMIG.ADD"), UserID = "praxis", Password = "geheim".ToSecureString() };
            var error = Assert.Throws<Exception>(() => missing.AdsTryConnect(out _));
            Assert.IsType<AdsException>(error.InnerException);
            Assert.Throws<ArgumentNullException>(() => new AdsConnectionInfo { DataSource = dictionary }.AdsTryConnect(out _));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Entities_are_stored_in_the_dictionary_read_queried_and_deleted(bool simple)
        {
            using (IAdsDataLayer layer = Layer(simple))
            {
                Assert.Equal(dictionary, layer.DataDictionary);
                Assert.Equal(AdsServerType.LOCAL, layer.ServerType);
                string anna = AddPatient(layer, "Anna", 3);
                AddPatient(layer, "Bert", 1);

                using (var unitOfWork = new UnitOfWork(layer))
                {
                    Assert.Equal(3, unitOfWork.GetObjectByKey<AdsTestPatient>(anna).Visits);
                    Assert.Equal("Bert", unitOfWork.Query<AdsTestPatient>().Single(p => p.Visits < 2).Name);
                    var byCriteria = new XPCollection<AdsTestPatient>(unitOfWork, CriteriaOperator.Parse("Name = ?", "Anna"));
                    Assert.Equal(anna, byCriteria.Single().Identity);
                    unitOfWork.Delete(byCriteria.Single());
                    unitOfWork.CommitChanges();
                }

                using (var unitOfWork = new UnitOfWork(layer))
                {
                    Assert.Null(unitOfWork.GetObjectByKey<AdsTestPatient>(anna));
                }
            }

            using (var connection = new AdsConnection("Data Source=" + dictionary))
            {
                connection.Open();
                Assert.Equal("Bert", new AdsCommand("SELECT NAME1 FROM ADSPATIENT;", connection).ExecuteScalar());
            }
        }

        [Fact]
        public void Schema_helpers_list_tables_views_and_columns()
        {
            using (IAdsDataLayer layer = Layer(false))
            {
                AddPatient(layer, "Anna", 3);
                using (var unitOfWork = new UnitOfWork(layer))
                {
                    unitOfWork.ExecuteNonQuery("CREATE VIEW ADSVISITS AS SELECT NAME1, Visits FROM ADSPATIENT;");
                }

                Assert.Contains("ADSPATIENT", layer.GetTableNames());
                Assert.Contains("ADSPATIENT", layer.GetTableNames("Identity"));
                Assert.True(layer.HasTable("adspatient", StringComparison.OrdinalIgnoreCase));
                Assert.False(layer.HasTable("adspatient", StringComparison.Ordinal));
                Assert.True(layer.HasView("ADSVISITS", StringComparison.Ordinal));
                Assert.True(layer.HasColumn("ADSPATIENT", "NAME1", StringComparison.Ordinal));
                Assert.False(layer.HasColumn("ADSPATIENT", "Name", StringComparison.Ordinal));
                Assert.Contains("Visits", layer.GetTableInfos()["ADSPATIENT"].ColumnNames);
                Assert.Equal(typeof(int), layer.GetColumnInfos("ADSVISITS")["Visits"].Type);
            }
        }

        [Theory]
        [InlineData(7, 28, CompareType.Equal, true)]
        [InlineData(7, 28, CompareType.NotEqual, false)]
        [InlineData(8, 0, CompareType.LessThan, true)]
        [InlineData(7, 28, CompareType.LessThan, false)]
        [InlineData(7, 28, CompareType.LessOrEqual, true)]
        [InlineData(6, 99, CompareType.GreaterThan, true)]
        [InlineData(7, 29, CompareType.GreaterOrEqual, false)]
        public void CompareDDVersion_compares_major_before_minor(int major, int minor, CompareType compareType, bool expected)
        {
            using (IAdsDataLayer layer = Layer(true))
            {
                using (var unitOfWork = new UnitOfWork(layer))
                {
                    unitOfWork.ExecuteNonQuery("EXECUTE PROCEDURE sp_ModifyDatabase('VERSION_MAJOR', '7');");
                    unitOfWork.ExecuteNonQuery("EXECUTE PROCEDURE sp_ModifyDatabase('VERSION_MINOR', '28');");
                }
                Assert.Equal(expected, layer.CompareDDVersion(major, minor, compareType));
            }
        }

        [Fact]
        public void Statements_are_traced_when_the_configuration_turns_xpo_tracing_on()
        {
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["XpoSettings:IsTraceEnabled"] = "true" })
                .Build();
            var services = new ServiceCollection().AddLogging().AddXpoOptions(configuration).BuildServiceProvider();
            var output = new StringWriter();
            var listener = new TextWriterTraceListener(output);
            Trace.Listeners.Add(listener);
            try
            {
                services.GetRequiredService<IXpoOptionsService>().Configure();
                Assert.NotNull(Trace.Listeners["xpo"]);
                using (IAdsDataLayer layer = Layer(false))
                {
                    AddPatient(layer, "Anna", 3);
                }
                listener.Flush();
                Assert.Contains("ADSPATIENT", output.ToString());
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                Trace.Listeners.Remove("xpo");
            }
        }
    }
}
