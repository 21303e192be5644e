using System;
using System.Linq;
using Advantage.Data.Provider;
using DevExpress.Xpo;
using sytevel.Common.Extensions;
using sytevel.Tests.TZalravia.Part1;
using Xunit;
using Provider = sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Provider;
using SchedulerService = sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Service;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// Therapist and service short keys are stored by value in the appointment and planning
    /// tables of the location database; renaming the therapist or service rewrites them.
    /// </summary>
    public class SchedulerKeyRenameTests
    {
        private static readonly string[] Tables =
        {
            "TERMINE:HERKUNFT", "PLANUNG:HERKUNFT", "RPSTAPEL:HERKUNFT", "RESTERM:RESSOURCE", "TRMRES:RESOURCE",
            "BEHJAHR:BEHANDLER", "BEHZEIT:BEHANDLER", "BEHINFO:BEHANDLER", "TAKTSCH:BEHANDLER", "TRMHIST:HERKUNFT"
        };

        private static readonly string[] ServiceTables =
        {
            "TERMINE:LEISTUNG", "PLANUNG:LEISTUNG", "PLANPROG:LEISTUNG", "RPSTAPEL:LEISTUNG", "LSTGPLAN:LEISTUNG",
            "LSTGPROG:LEISTUNG", "LSTGAUSL:LEISTUNG", "KETTEN:LEISTUNG:KETTE"
        };

        private static object Scalar(AdsConnection connection, string sql) => new AdsCommand(sql, connection).ExecuteScalar();

        /// <summary>Tables given as "TABLE:COLUMN[:COLUMN]", each with one row holding the key in every column.</summary>
        private static void CreateTables(PracticeDatabase database, string[] tables, string key)
        {
            using (var connection = new AdsConnection(database.ConnectionString.ToUnsecureString()))
            {
                connection.Open();
                foreach (var table in tables)
                {
                    var parts = table.Split(':');
                    var columns = parts.Skip(1).Select(c => $"\"{c}\"").ToList();
                    string extra = parts[0] == "TERMINE" && parts[1] == "HERKUNFT" ? ", \"RESOURCES\"" : string.Empty;
                    new AdsCommand($"CREATE TABLE \"{parts[0]}\" ({string.Join(", ", columns)}{extra});", connection).ExecuteNonQuery();
                    new AdsCommand($"INSERT INTO \"{parts[0]}\" ({string.Join(", ", columns)}{extra}) VALUES ({string.Join(", ", columns.Select(c => $"'{key}'"))}{(extra.Length > 0 ? $", 'XXX;{key};YYY'" : "")});", connection).ExecuteNonQuery();
                }
            }
        }

        private static void AssertKey(PracticeDatabase database, string[] tables, string key)
        {
            using (var connection = new AdsConnection(database.ConnectionString.ToUnsecureString()))
            {
                connection.Open();
                foreach (var table in tables)
                {
                    var parts = table.Split(':');
                    foreach (var column in parts.Skip(1))
                    {
                        Assert.Equal(key, Scalar(connection, $"SELECT \"{column}\" FROM \"{parts[0]}\";"));
                    }
                }
            }
        }

        [Fact]
        public void Renaming_a_therapist_rewrites_the_key_in_the_appointment_tables()
        {
            using (var database = new PracticeDatabase())
            {
                CreateTables(database, Tables, "ABC");

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var provider = new Provider(unitOfWork) { UserKey = "ABC" };
                    unitOfWork.CommitChanges();

                    provider.UserKey = "XYZ";
                    unitOfWork.CommitChanges();
                }

                AssertKey(database, Tables, "XYZ");
                using (var connection = new AdsConnection(database.ConnectionString.ToUnsecureString()))
                {
                    connection.Open();
                    Assert.Equal("XXX;XYZ;YYY", Scalar(connection, "SELECT \"RESOURCES\" FROM \"TERMINE\";"));
                }
            }
        }

        /// <summary>
        /// A service key is also the key of a service package (KETTEN.KETTE) and of its members
        /// (KETTEN.LEISTUNG); both follow the rename.
        /// </summary>
        [Fact]
        public void Renaming_a_service_rewrites_the_key_in_the_planning_tables_and_packages()
        {
            using (var database = new PracticeDatabase())
            {
                CreateTables(database, ServiceTables, "KG");

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var service = new SchedulerService(unitOfWork) { UserKey = "KG" };
                    unitOfWork.CommitChanges();

                    service.UserKey = "KGG";
                    unitOfWork.CommitChanges();
                }

                AssertKey(database, ServiceTables, "KGG");
            }
        }

        /// <summary>A service key changed and then discarded, not saved, leaves the tables alone.</summary>
        [Fact]
        public void A_discarded_service_key_change_rewrites_nothing()
        {
            using (var database = new PracticeDatabase())
            {
                CreateTables(database, ServiceTables, "KG");

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var service = new SchedulerService(unitOfWork) { UserKey = "KG" };
                    unitOfWork.CommitChanges();

                    service.UserKey = "KGG";
                }

                AssertKey(database, ServiceTables, "KG");
            }
        }
    }
}
