using System;
using Advantage.Data.Provider;
using DevExpress.Xpo;
using sytevel.Common.Extensions;
using sytevel.Tests.TZalravia.Part1;
using Xunit;
using Provider = sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Provider;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// A therapist's short key is stored by value in the appointment tables of the location
    /// database; renaming the therapist rewrites them.
    /// </summary>
    [Collection("PracticeDatabase")]
    public class SchedulerKeyRenameTests
    {
        private static readonly string[] Tables =
        {
            "TERMINE:HERKUNFT", "PLANUNG:HERKUNFT", "RPSTAPEL:HERKUNFT", "RESTERM:RESSOURCE", "TRMRES:RESOURCE",
            "BEHJAHR:BEHANDLER", "BEHZEIT:BEHANDLER", "BEHINFO:BEHANDLER", "TAKTSCH:BEHANDLER", "TRMHIST:HERKUNFT"
        };

        private static object Scalar(AdsConnection connection, string sql) => new AdsCommand(sql, connection).ExecuteScalar();

        [Fact]
        public void Renaming_a_therapist_rewrites_the_key_in_the_appointment_tables()
        {
            using (var database = new PracticeDatabase())
            {
                using (var connection = new AdsConnection(database.ConnectionString.ToUnsecureString()))
                {
                    connection.Open();
                    foreach (var table in Tables)
                    {
                        var parts = table.Split(':');
                        string extra = parts[0] == "TERMINE" ? ", \"RESOURCES\"" : string.Empty;
                        new AdsCommand($"CREATE TABLE \"{parts[0]}\" (\"{parts[1]}\"{extra});", connection).ExecuteNonQuery();
                        new AdsCommand($"INSERT INTO \"{parts[0]}\" (\"{parts[1]}\"{extra}) VALUES ('ABC'{(extra.Length > 0 ? ", 'XXX;ABC;YYY'" : "")});", connection).ExecuteNonQuery();
                    }
                }

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    var provider = new Provider(unitOfWork) { UserKey = "ABC" };
                    unitOfWork.CommitChanges();

                    provider.UserKey = "XYZ";
                    unitOfWork.CommitChanges();
                }

                using (var connection = new AdsConnection(database.ConnectionString.ToUnsecureString()))
                {
                    connection.Open();
                    foreach (var table in Tables)
                    {
                        var parts = table.Split(':');
                        Assert.Equal("XYZ", Scalar(connection, $"SELECT \"{parts[1]}\" FROM \"{parts[0]}\";"));
                    }
                    Assert.Equal("XXX;XYZ;YYY", Scalar(connection, "SELECT \"RESOURCES\" FROM \"TERMINE\";"));
                }
            }
        }
    }
}
