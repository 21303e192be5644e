// Stand-in for the Advantage SQL engine's dialect: translates the ADS SQL the suite sends that
// SQLite does not speak (SELECT TOP n, the SYSTEM.TABLES/VIEWS/COLUMNS catalog, LEFT(s, n),
// LOCATE(search, s), sp_ModifyDatabase for the dictionary version, free tables named by file in a
// directory, CREATE INDEX on such a table) into
// SQLite statements; everything else is handed on unchanged.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Advantage.Data.Provider
{
    internal static class AdsSql
    {
        private const string UserTables = "m.type = 'table' AND m.name NOT LIKE 'sqlite\\_%' ESCAPE '\\'";

        private static readonly Dictionary<string, string> Catalog = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["TABLES"] = "(SELECT m.name COLLATE NOCASE AS Name, (SELECT group_concat(p.name) FROM pragma_table_info(m.name) p WHERE p.pk > 0) AS Table_Primary_Key FROM sqlite_master m WHERE " + UserTables + ")",
            ["VIEWS"] = "(SELECT m.name COLLATE NOCASE AS Name, m.sql AS View_Stmt FROM sqlite_master m WHERE m.type = 'view')",
            ["COLUMNS"] = "(SELECT p.name COLLATE NOCASE AS Name, m.name COLLATE NOCASE AS Parent, p.cid + 1 AS Field_Num, p.type AS Field_Type, p.dflt_value AS Field_Default_Value FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE " + UserTables + ")",
        };

        private static readonly Regex CatalogName = new Regex(@"\bSYSTEM\.(TABLES|VIEWS|COLUMNS)\b", RegexOptions.IgnoreCase);
        private static readonly Regex Top = new Regex(@"^(\s*SELECT\s+)TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
        private static readonly Regex Left = new Regex(@"\bLEFT\s*\(", RegexOptions.IgnoreCase);
        private static readonly Regex Locate = new Regex(@"\bLOCATE\s*\(", RegexOptions.IgnoreCase);
        private static readonly Regex CreateIndex = new Regex(@"^\s*CREATE\s+INDEX\s+(""[^""]+""|\[[^\]]+\]|\w+)\s+ON\s+(""[^""]+""|\[[^\]]+\]|\w+)\s*(\(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ModifyVersion = new Regex(@"^\s*EXECUTE\s+PROCEDURE\s+sp_ModifyDatabase\s*\(\s*'VERSION_(MAJOR|MINOR)'\s*,\s*'(\d+)'\s*\)\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex TableReference = new Regex(@"\b(FROM|JOIN|INTO|UPDATE)\s+(""[^""]+""|\[[^\]]+\]|[\w.$]+)", RegexOptions.IgnoreCase);
        private static bool functionsRegistered;

        internal static void RegisterFunctions()
        {
            if (!functionsRegistered)
            {
                SqliteFunction.RegisterFunction(typeof(LeftFunction));
                SqliteFunction.RegisterFunction(typeof(LocateFunction));
                functionsRegistered = true;
            }
        }

        internal static string Translate(string sql, AdsConnection connection)
        {
            var result = new StringBuilder();
            int version = -1;
            foreach (string statement in Split(sql ?? string.Empty))
            {
                if (statement.Trim().Length == 0)
                {
                    continue;
                }
                string text = statement;
                Match modify = ModifyVersion.Match(text);
                if (modify.Success)
                {
                    if (version < 0)
                    {
                        version = connection.DictionaryVersion;
                    }
                    int value = int.Parse(modify.Groups[2].Value);
                    version = modify.Groups[1].Value.ToUpperInvariant() == "MAJOR" ? (value << 16) | (version & 0xFFFF) : (version & ~0xFFFF) | value;
                    text = "PRAGMA user_version = " + version;
                }
                text = CatalogName.Replace(text, m => connection.IsFreeTableDirectory ? FreeTableCatalog(m.Groups[1].Value, connection) : Catalog[m.Groups[1].Value]);
                Match index = CreateIndex.Match(text);
                if (connection.IsFreeTableDirectory && index.Success && connection.AttachFreeTable(index.Groups[2].Value.Trim('"', '[', ']')) is string table)
                {
                    // The index goes into the table's own file; one of the same name is replaced (the suite reruns its index script after each import).
                    string schema = table.Substring(0, table.IndexOf('.')), name = schema + ".\"" + index.Groups[1].Value.Trim('"', '[', ']') + "\"";
                    text = "DROP INDEX IF EXISTS " + name + ";\nCREATE INDEX " + name + " ON " + table.Substring(schema.Length + 1) + " " + index.Groups[3].Value;
                }
                text = Left.Replace(text, "ads_left(");
                text = Locate.Replace(text, "ads_locate(");
                Match top = Top.Match(text);
                if (top.Success)
                {
                    text = top.Groups[1].Value + text.Substring(top.Length).TrimEnd() + " LIMIT " + top.Groups[2].Value;
                }
                if (connection.IsFreeTableDirectory)
                {
                    text = TableReference.Replace(text, m =>
                    {
                        string schema = connection.AttachFreeTable(m.Groups[2].Value.Trim('"', '[', ']'));
                        return schema == null ? m.Value : m.Groups[1].Value + " " + schema;
                    });
                }
                result.Append(text).Append(";\n");
            }
            return result.ToString();
        }

        /// <summary>The catalog of a free-table folder: the tables in its files and their columns.</summary>
        private static string FreeTableCatalog(string view, AdsConnection connection)
        {
            switch (view.ToUpperInvariant())
            {
                case "VIEWS":
                    return Catalog[view];
                case "TABLES":
                    connection.FillFreeTableCatalog();
                    return "(SELECT DISTINCT Parent AS Name, NULL AS Table_Primary_Key FROM temp.ads_free_columns)";
                default:
                    connection.FillFreeTableCatalog();
                    return "(SELECT * FROM temp.ads_free_columns)";
            }
        }

        /// <summary>Splits a script at ';' outside quotes and brackets.</summary>
        internal static List<string> Split(string sql)
        {
            var statements = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            foreach (char c in sql)
            {
                if (quote != '\0')
                {
                    if (c == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '[')
                {
                    quote = ']';
                }
                else if (c == ';')
                {
                    statements.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            statements.Add(current.ToString());
            return statements;
        }

        /// <summary>LEFT(s, n) of ADS SQL (LEFT is a keyword in SQLite).</summary>
        [SqliteFunction(Name = "ads_left", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class LeftFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull)
                {
                    return DBNull.Value;
                }
                string text = Convert.ToString(args[0]);
                return text.Substring(0, Math.Max(0, Math.Min(Convert.ToInt32(args[1]), text.Length)));
            }
        }

        /// <summary>LOCATE(search, s) of ADS SQL: the 1-based position of search in s, 0 when absent.</summary>
        [SqliteFunction(Name = "ads_locate", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class LocateFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull || args[1] == null || args[1] is DBNull)
                {
                    return DBNull.Value;
                }
                return Convert.ToString(args[1]).IndexOf(Convert.ToString(args[0]), StringComparison.Ordinal) + 1;
            }
        }
    }

    /// <summary>
    /// Record locks of all connections of this process, per database file, table and record
    /// number (the lock of the native server, kept here).
    /// </summary>
    internal static class RecordLocks
    {
        private static readonly Dictionary<string, AdsConnection> Owners = new Dictionary<string, AdsConnection>();

        internal static string Key(AdsConnection connection, string table, long recordNumber)
        {
            return connection.DatabasePath + "|" + table.Trim('"', '[', ']').ToUpperInvariant() + "|" + recordNumber;
        }

        internal static bool TryLock(string key, AdsConnection owner)
        {
            lock (Owners)
            {
                if (Owners.TryGetValue(key, out AdsConnection current) && current != owner)
                {
                    return false;
                }
                Owners[key] = owner;
                return true;
            }
        }

        internal static bool IsLockedByOther(string key, AdsConnection connection)
        {
            lock (Owners)
            {
                return Owners.TryGetValue(key, out AdsConnection current) && current != connection;
            }
        }

        internal static bool IsLockedBy(string key, AdsConnection connection)
        {
            lock (Owners)
            {
                return Owners.TryGetValue(key, out AdsConnection current) && current == connection;
            }
        }

        internal static void Unlock(string key, AdsConnection owner)
        {
            lock (Owners)
            {
                if (IsLockedBy(key, owner))
                {
                    Owners.Remove(key);
                }
            }
        }

        internal static void ReleaseAll(AdsConnection owner)
        {
            lock (Owners)
            {
                foreach (var pair in new List<KeyValuePair<string, AdsConnection>>(Owners))
                {
                    if (pair.Value == owner)
                    {
                        Owners.Remove(pair.Key);
                    }
                }
            }
        }
    }
}
