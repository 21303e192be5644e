// Stand-in for Advantage.Data.Provider.AdsConnectionStringBuilder: the connection-string keys the
// suite reads and writes (Data Source, User ID, Password, ServerType, TableType, CharType,
// TrimTrailingSpaces, ReadOnly) on top of the framework's key/value builder.
using System;
using System.Data.Common;

namespace Advantage.Data.Provider
{
    public class AdsConnectionStringBuilder : DbConnectionStringBuilder
    {
        public AdsConnectionStringBuilder()
        {
        }

        public AdsConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource { get => Get("Data Source"); set => this["Data Source"] = value; }
        public string UserID { get => Get("User ID"); set => this["User ID"] = value; }
        public string Password { get => Get("Password"); set => this["Password"] = value; }
        public string ServerType { get => Get("ServerType"); set => this["ServerType"] = value; }
        public string TableType { get => Get("TableType"); set => this["TableType"] = value; }
        public string CharType { get => Get("CharType"); set => this["CharType"] = value; }
        public bool TrimTrailingSpaces { get => GetBool("TrimTrailingSpaces"); set => this["TrimTrailingSpaces"] = value; }
        public bool ReadOnly { get => GetBool("ReadOnly"); set => this["ReadOnly"] = value; }

        private string Get(string key)
        {
            return TryGetValue(key, out object value) ? Convert.ToString(value) : string.Empty;
        }

        private bool GetBool(string key)
        {
            string value = Get(key).Trim();
            return value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1";
        }
    }
}
