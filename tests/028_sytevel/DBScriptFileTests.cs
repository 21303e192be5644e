using System;
using System.IO;
using System.Security;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo.DB;
using sytevel.Common.Extensions;
using sytevel.Service.Core.Xpo.Ads;
using sytevel.Service.Core.Xpo.Ads.Enumerations;
using Xunit;

namespace sytevel.Tests.ServiceCore
{
    public class DBScriptFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sytevel-028-" + Guid.NewGuid().ToString("N"));

        public DBScriptFileTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "TEST.ADD"), new byte[0]);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Script_runs_with_its_parameters_and_the_data_directory()
        {
            SecureString connectionString;
            using (var info = new AdsConnectionInfo { DataSource = Path.Combine(folder, "TEST.ADD"), UserID = "praxis", Password = "geheim".ToSecureString(), ServerType = AdsServerType.LOCAL })
            {
                Assert.True(info.AdsTryConnect(out connectionString));
            }
            AdsDataLayer layer = AdsConnectionHelper.GetAdsDataLayer(connectionString, GetType().Assembly, AutoCreateOption.DatabaseAndSchema);
            using (var unitOfWork = new UnitOfWork(layer))
            {
                unitOfWork.ExecuteNonQuery("CREATE TABLE NOTE (TEXT CHAR(50), DIR CHAR(200));");
                unitOfWork.ExecuteNonQuery("INSERT INTO NOTE (TEXT, DIR) VALUES ('', '');");
            }

            string scriptFile = Path.Combine(folder, "update.sql");
            File.WriteAllText(scriptFile, "UPDATE NOTE SET TEXT = :TEXT, DIR = '%DataDir%';");
            using (var script = new DBScriptFile(layer))
            {
                script.ReadScriptFile(scriptFile);
                script.AddParameter("text", "aus dem Skript");
                script.AddParameter("missing", 1);
                script.ExecuteScript();

                using (var unitOfWork = new UnitOfWork(layer))
                {
                    object[] row = unitOfWork.ExecuteQuery("SELECT TEXT, DIR FROM NOTE;").ResultSet[0].Rows[0].Values;
                    Assert.Equal("aus dem Skript", ((string)row[0]).Trim());
                    Assert.Equal(layer.DataSourceDirectory, ((string)row[1]).Trim());
                }
            }
        }
    }
}
