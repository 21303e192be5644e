// Stand-in for Advantage.Data.Provider.AdsConnection: the connection's Data Source names a SQLite
// database file (a data dictionary or table file); a directory opens the free tables in it (each
// table is a database file of its own, attached when a statement names it). UNC names are served
// only for this machine ("\\host\rest" is the local path "/rest"), as no other server exists here.
// User ID and Password are taken as given. The dictionary version lives in the database's
// user_version (major * 65536 + minor). Connections take no part in an ambient System.Transactions
// transaction (the suite opens none; under Mono an opened WCF host leaves one on the thread, and
// SQLite connections would join it and keep their writes uncommitted).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Mono.Data.Sqlite;

namespace Advantage.Data.Provider
{
    public class AdsConnection : DbConnection
    {
        private static long lastHandle;
        private string connectionString = string.Empty;
        private SqliteConnection inner;
        private readonly Dictionary<string, string> attachedFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public AdsConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get => connectionString;
            set => connectionString = value ?? string.Empty;
        }

        public override string DataSource => new AdsConnectionStringBuilder(connectionString).DataSource;

        public override string Database => DataSource;

        public override ConnectionState State => inner == null ? ConnectionState.Closed : ConnectionState.Open;

        public override string ServerVersion => Inner.ServerVersion;

        /// <summary>The local machine, the only server the stand-in serves.</summary>
        public string ServerName => Environment.MachineName;

        public int DDVersionMajor => DictionaryVersion >> 16;

        public int DDVersionMinor => DictionaryVersion & 0xFFFF;

        public IntPtr ConnectionHandle { get; private set; }

        /// <summary>Full path of the database file, or of the directory holding free tables.</summary>
        internal string DatabasePath { get; private set; }

        internal bool IsFreeTableDirectory { get; private set; }

        internal SqliteConnection Inner => inner ?? throw new InvalidOperationException("Die Verbindung ist nicht geöffnet.");

        internal int DictionaryVersion
        {
            get
            {
                if (IsFreeTableDirectory)
                {
                    return 0;
                }
                using (var command = new SqliteCommand("PRAGMA user_version;", Inner))
                {
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
        }

        public static void FlushConnectionPool()
        {
            SqliteConnection.ClearAllPools();
        }

        public override void Open()
        {
            if (inner != null)
            {
                return;
            }
            var builder = new AdsConnectionStringBuilder(connectionString);
            string path = ResolvePath(builder.DataSource);
            var sqlite = new SqliteConnectionStringBuilder { Version = 3, FailIfMissing = true, Enlist = false };
            if (Directory.Exists(path))
            {
                IsFreeTableDirectory = true;
                sqlite.DataSource = ":memory:";
            }
            else if (File.Exists(path))
            {
                sqlite.DataSource = path;
                if (builder.ReadOnly)
                {
                    sqlite["Read Only"] = true;
                }
            }
            else
            {
                throw new AdsException(string.Format("Die Datenquelle '{0}' wurde nicht gefunden.", builder.DataSource), AdsException.CannotOpen);
            }
            var connection = new SqliteConnection(sqlite.ConnectionString);
            try
            {
                connection.Open();
            }
            catch (SqliteException e)
            {
                connection.Dispose();
                throw new AdsException(e.Message, AdsException.CannotOpen, e);
            }
            AdsSql.RegisterFunctions();
            DatabasePath = path;
            inner = connection;
            ConnectionHandle = new IntPtr(Interlocked.Increment(ref lastHandle));
        }

        public override void Close()
        {
            if (inner == null)
            {
                return;
            }
            RecordLocks.ReleaseAll(this);
            inner.Dispose();
            inner = null;
            attachedFiles.Clear();
            ConnectionHandle = IntPtr.Zero;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        public new AdsCommand CreateCommand()
        {
            return new AdsCommand(null, this);
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new AdsTransaction(this, Inner.BeginTransaction());
        }

        /// <summary>
        /// For a free-table directory: the schema name under which the table file is attached, or
        /// null when the directory holds no such file (a name without extension also finds
        /// name.adt and name.dbf).
        /// </summary>
        internal string AttachFreeTable(string tableName)
        {
            if (attachedFiles.TryGetValue(tableName, out string schema))
            {
                return schema;
            }
            // File names compare without regard to case, as on the Windows server.
            string[] files = Directory.GetFiles(DatabasePath);
            string file = new[] { tableName, tableName + ".adt", tableName + ".dbf" }
                .Select(candidate => files.FirstOrDefault(f => string.Equals(Path.GetFileName(f), candidate, StringComparison.OrdinalIgnoreCase)))
                .FirstOrDefault(f => f != null);
            if (file == null)
            {
                return null;
            }
            schema = "ft" + attachedFiles.Count;
            using (var command = new SqliteCommand("ATTACH DATABASE :file AS " + schema + ";", Inner))
            {
                command.Parameters.Add(new SqliteParameter(":file", file));
                command.ExecuteNonQuery();
            }
            using (var command = new SqliteCommand("SELECT name FROM " + schema + ".sqlite_master WHERE type = 'table' LIMIT 1;", Inner))
            {
                schema = schema + ".\"" + Convert.ToString(command.ExecuteScalar()).Replace("\"", "\"\"") + "\"";
            }
            attachedFiles[tableName] = schema;
            return schema;
        }

        /// <summary>
        /// For a free-table directory: fills temp.ads_free_columns (Name, Parent, Field_Num,
        /// Field_Type, Field_Default_Value) with the columns of every table file (.adt, .dbf) in it,
        /// Parent being the file name without extension. Files not attached yet are read on a
        /// connection of their own, as SQLite attaches no more than ten databases.
        /// </summary>
        internal void FillFreeTableCatalog()
        {
            using (var command = new SqliteCommand("CREATE TEMP TABLE IF NOT EXISTS ads_free_columns (Name TEXT COLLATE NOCASE, Parent TEXT COLLATE NOCASE, "
                + "Field_Num INTEGER, Field_Type TEXT, Field_Default_Value TEXT); DELETE FROM temp.ads_free_columns;", Inner))
            {
                command.ExecuteNonQuery();
            }
            foreach (string file in Directory.GetFiles(DatabasePath).Where(f => new[] { ".adt", ".dbf" }.Contains(Path.GetExtension(f).ToLowerInvariant())))
            {
                string parent = Path.GetFileNameWithoutExtension(file);
                attachedFiles.TryGetValue(parent, out string attached);
                SqliteConnection source = Inner;
                try
                {
                    if (attached == null)
                    {
                        var builder = new SqliteConnectionStringBuilder { DataSource = file, Version = 3, FailIfMissing = true, Enlist = false };
                        builder["Read Only"] = true;
                        source = new SqliteConnection(builder.ConnectionString);
                        source.Open();
                    }
                    string schema = attached == null ? "main" : attached.Substring(0, attached.IndexOf('.'));
                    var columns = new List<object[]>();
                    using (var command = new SqliteCommand("SELECT p.name, p.cid + 1, p.type, p.dflt_value FROM pragma_table_info((SELECT name FROM " + schema
                        + ".sqlite_master WHERE type = 'table' LIMIT 1), :schema) p;", source))
                    {
                        command.Parameters.Add(new SqliteParameter(":schema", schema));
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var values = new object[4];
                                reader.GetValues(values);
                                columns.Add(values);
                            }
                        }
                    }
                    foreach (object[] column in columns)
                    {
                        using (var command = new SqliteCommand("INSERT INTO temp.ads_free_columns VALUES (:name, :parent, :num, :type, :default);", Inner))
                        {
                            command.Parameters.Add(new SqliteParameter(":name", column[0]));
                            command.Parameters.Add(new SqliteParameter(":parent", parent));
                            command.Parameters.Add(new SqliteParameter(":num", column[1]));
                            command.Parameters.Add(new SqliteParameter(":type", column[2]));
                            command.Parameters.Add(new SqliteParameter(":default", column[3]));
                            command.ExecuteNonQuery();
                        }
                    }
                }
                finally
                {
                    if (attached == null)
                    {
                        source.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Maps a data source to a local path: "\\host[:port]\rest" (or with slashes) is "/rest"
        /// when host is this machine; backslashes are read as path separators.
        /// </summary>
        internal static string ResolvePath(string dataSource)
        {
            string path = (dataSource ?? string.Empty).Trim().Replace('\\', '/');
            if (path.Length == 0)
            {
                throw new AdsException("Es wurde keine Datenquelle angegeben.", AdsException.CannotOpen);
            }
            if (path.StartsWith("//"))
            {
                int slash = path.IndexOf('/', 2);
                string host = slash < 0 ? path.Substring(2) : path.Substring(2, slash - 2);
                if (!IsLocalHost(host))
                {
                    throw new AdsException(string.Format("Der Server '{0}' wurde nicht gefunden.", host), AdsException.CannotOpen);
                }
                path = slash < 0 ? "/" : path.Substring(slash);
            }
            return Path.GetFullPath(path);
        }

        internal static bool IsLocalHost(string host)
        {
            string name = host.Split(':')[0];
            if (name == "127.0.0.1" || name.Equals("localhost", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            name = name.Split('.')[0];
            return name.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || name.Equals(Dns.GetHostName().Split('.')[0], StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>Stand-in for the provider's transaction over the SQLite transaction.</summary>
    public class AdsTransaction : DbTransaction
    {
        private readonly AdsConnection connection;

        internal AdsTransaction(AdsConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; }

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        protected override DbConnection DbConnection => connection;

        public override void Commit() => Inner.Commit();

        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
