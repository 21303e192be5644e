using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Transactions;
using Advantage.Data.Provider;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Service.Core.Xpo.Ads;
using sytevel.Service.Core.Xpo.Ads.Enumerations;
using Xunit;

namespace sytevel.Tests.TZalravia.Part1
{
    /// <summary>
    /// A practice database made in a temporary folder (Advantage stand-in over SQLite) and opened
    /// through the ADS data layer with the practice entities. New entities draw their UOIDs from
    /// the licence seat of the practice data layer, whose opening needs the hidden ADS accounts;
    /// so the rows are written as the legacy program writes them and the entities read them.
    /// </summary>
    public class PracticeDatabase : IDisposable
    {

        /// <summary>
        /// Beside the test assembly, not in the temp folder: other tests point TMPDIR elsewhere for a while.
        /// </summary>
        public string Folder { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tz031-" + Guid.NewGuid().ToString("N"));

        public PracticeDatabase()
        {
            Directory.CreateDirectory(Folder);
            Dictionary = Path.Combine(Folder, "TPBCL.ADD");
            File.WriteAllBytes(Dictionary, new byte[0]);
            ConnectionString = Connect(false);
            classes.CollectClassInfos(typeof(DBEntity).Assembly);
        }

        private readonly XPDictionary classes = new ReflectionDictionary();
        private IDataLayer dataLayer;

        public string Dictionary { get; }

        public SecureString ConnectionString { get; }

        /// <summary>
        /// Opened on first use, after the rows are written.
        /// </summary>
        public IDataLayer DataLayer
        {
            get
            {
                if (dataLayer == null)
                {
                    using (new TransactionScope(TransactionScopeOption.Suppress))
                    {
                        dataLayer = AdsConnectionHelper.GetAdsDataLayer(ConnectionString, typeof(DBEntity).Assembly, AutoCreateOption.DatabaseAndSchema);
                    }
                }
                return dataLayer;
            }
        }

        public SecureString Connect(bool readOnly)
        {
            using (var info = new AdsConnectionInfo { DataSource = Dictionary, UserID = "praxis", Password = "geheim".ToSecureString(), ServerType = AdsServerType.LOCAL, IsReadOnly = readOnly })
            {
                Assert.True(info.AdsTryConnect(out SecureString connectionString));
                return connectionString;
            }
        }

        /// <summary>
        /// Writes one row of T (values by member name); its table gets the columns of every class
        /// stored in it.
        /// </summary>
        public void Insert<T>(string uoid, params (string Member, object Value)[] cells)
        {
            XPClassInfo classInfo = classes.GetClassInfo(typeof(T));
            var columns = classes.Classes.Cast<XPClassInfo>().Where(c => c.IsPersistent && c.TableName == classInfo.TableName)
                .SelectMany(c => c.PersistentProperties.Cast<XPMemberInfo>()).Select(m => m.MappingField).Concat(new[] { "@ObjectType" })
                .Distinct(StringComparer.OrdinalIgnoreCase);
            var row = new[] { ("UOID", (object)uoid), ("@ObjectType", typeof(T).FullName) }
                .Concat(cells.Select(c => (classInfo.FindMember(c.Member).MappingField, c.Value))).ToList();
            // A service host opened earlier on this thread may leave an ambient transaction, which
            // the SQLite connections would join and never commit.
            using (new TransactionScope(TransactionScopeOption.Suppress))
            using (var connection = new AdsConnection(ConnectionString.ToUnsecureString()))
            {
                connection.Open();
                new AdsCommand($"CREATE TABLE IF NOT EXISTS {classInfo.TableName} ({string.Join(", ", columns.Select(c => "\"" + c + "\""))}, PRIMARY KEY (\"UOID\"));", connection).ExecuteNonQuery();
                var command = new AdsCommand($"INSERT INTO {classInfo.TableName} ({string.Join(", ", row.Select(c => "\"" + c.Item1 + "\""))}) VALUES ({string.Join(", ", row.Select((c, i) => ":p" + i))});", connection);
                for (int i = 0; i < row.Count; i++)
                {
                    command.Parameters.Add(new AdsParameter("p" + i, row[i].Item2));
                }
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            dataLayer?.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
