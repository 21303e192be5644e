// Stand-in for the native Advantage client engine (ace32/ace64, called as AdvantageClientEngine.ACE)
// for the server discovery the suite runs: the only server found is this machine, the one the
// stand-in provider serves. AdsCopyTable writes the server list as a free table (a SQLite file)
// that a local connection to its directory reads.
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;

namespace AdvantageClientEngine
{
    public static class ACE
    {
        public const uint AE_SUCCESS = 0;
        public const uint AE_INVALID_HANDLE = 5018;
        public const ushort ADS_LOCAL_SERVER = 1;
        public const uint ADS_DEFAULT = 0;

        /// <summary>Port the local stand-in server is listed with.</summary>
        public const int LocalServerPort = 6262;

        private static readonly Dictionary<IntPtr, object> Handles = new Dictionary<IntPtr, object>();
        private static long lastHandle;

        /// <summary>Lists the reachable servers (this machine) under a new table handle.</summary>
        public static uint AdsFindServers(uint options, out IntPtr serverTable)
        {
            var servers = new List<object[]>
            {
                new object[] { "127.0.0.1", LocalServerPort, string.Empty, Environment.MachineName },
            };
            serverTable = NewHandle(servers);
            return AE_SUCCESS;
        }

        public static uint AdsConnect60(string serverPath, ushort serverTypes, string userName, string password, uint options, out IntPtr connection)
        {
            connection = IntPtr.Zero;
            if (!Directory.Exists(serverPath) && !File.Exists(serverPath))
            {
                return AE_INVALID_HANDLE;
            }
            connection = NewHandle(serverPath);
            return AE_SUCCESS;
        }

        /// <summary>Writes the rows of a table handle into the free table file <paramref name="file"/>.</summary>
        public static uint AdsCopyTable(IntPtr table, ushort filterOption, string file)
        {
            if (!(Get(table) is List<object[]> servers))
            {
                return AE_INVALID_HANDLE;
            }
            using (var connection = new SqliteConnection("Data Source=" + file + ";Version=3;Enlist=False"))
            {
                connection.Open();
                var command = new SqliteCommand(string.Format("CREATE TABLE \"{0}\" (\"IP Addr\" VARCHAR(50), \"Port\" INT, \"Multicast Addr\" VARCHAR(50), \"Server Name\" VARCHAR(100));", Path.GetFileName(file).Replace("\"", "\"\"")), connection);
                command.ExecuteNonQuery();
                command.CommandText = string.Format("INSERT INTO \"{0}\" VALUES (:ip, :port, :multicast, :name);", Path.GetFileName(file).Replace("\"", "\"\""));
                foreach (object[] server in servers)
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(new SqliteParameter(":ip", server[0]));
                    command.Parameters.Add(new SqliteParameter(":port", server[1]));
                    command.Parameters.Add(new SqliteParameter(":multicast", server[2]));
                    command.Parameters.Add(new SqliteParameter(":name", server[3]));
                    command.ExecuteNonQuery();
                }
            }
            return AE_SUCCESS;
        }

        public static uint AdsDisconnect(IntPtr connection) => Release(connection);

        public static uint AdsCloseTable(IntPtr table) => Release(table);

        private static IntPtr NewHandle(object value)
        {
            lock (Handles)
            {
                var handle = new IntPtr(++lastHandle);
                Handles[handle] = value;
                return handle;
            }
        }

        private static object Get(IntPtr handle)
        {
            lock (Handles)
            {
                return Handles.TryGetValue(handle, out object value) ? value : null;
            }
        }

        private static uint Release(IntPtr handle)
        {
            lock (Handles)
            {
                return Handles.Remove(handle) ? AE_SUCCESS : AE_INVALID_HANDLE;
            }
        }
    }
}
