// Stand-in for Advantage.Data.Provider.AdsDataReader: a forward reader over the rows a statement
// returned, read from SQLite into memory when the command runs (so the connection is free for
// further statements while the reader is open).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Advantage.Data.Provider
{
    public class AdsDataReader : DbDataReader
    {
        internal sealed class ResultSet
        {
            internal string[] Names;
            internal Type[] Types;
            internal string[] TypeNames;
            internal DataTable Schema;
            internal List<object[]> Rows = new List<object[]>();
        }

        private readonly List<ResultSet> results = new List<ResultSet>();
        private readonly int recordsAffected;
        private int resultIndex;
        private bool closed;

        internal AdsDataReader(SqliteDataReader reader)
        {
            do
            {
                var set = new ResultSet
                {
                    Names = new string[reader.FieldCount],
                    Types = new Type[reader.FieldCount],
                    TypeNames = new string[reader.FieldCount],
                };
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    set.Names[i] = reader.GetName(i);
                    set.Types[i] = reader.GetFieldType(i) ?? typeof(object);
                    set.TypeNames[i] = reader.GetDataTypeName(i);
                }
                if (reader.FieldCount > 0)
                {
                    set.Schema = GetSchemaTable(reader, set);
                }
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    set.Rows.Add(values);
                }
                results.Add(set);
            }
            while (reader.NextResult());
            results.RemoveAll(set => set.Names.Length == 0);
            if (results.Count == 0)
            {
                results.Add(new ResultSet { Names = new string[0], Types = new Type[0], TypeNames = new string[0] });
            }
            recordsAffected = reader.RecordsAffected;
        }

        /// <summary>
        /// The schema SQLite reports; where it cannot (e.g. for catalog columns) the names and types
        /// of the result.
        /// </summary>
        private static DataTable GetSchemaTable(SqliteDataReader reader, ResultSet set)
        {
            try
            {
                return reader.GetSchemaTable();
            }
            catch (SqliteException)
            {
                var schema = new DataTable("SchemaTable");
                schema.Columns.Add("ColumnName", typeof(string));
                schema.Columns.Add("ColumnOrdinal", typeof(int));
                schema.Columns.Add("DataType", typeof(Type));
                schema.Columns.Add("AllowDBNull", typeof(bool));
                for (int i = 0; i < set.Names.Length; i++)
                {
                    schema.Rows.Add(set.Names[i], i, set.Types[i], true);
                }
                return schema;
            }
        }

        /// <summary>Takes over the results another reader holds.</summary>
        internal AdsDataReader(AdsDataReader source)
        {
            results = source.results;
            recordsAffected = source.recordsAffected;
        }

        /// <summary>Current row position in the result set (-1 before the first row).</summary>
        protected int Position { get; set; } = -1;

        internal ResultSet Current => results[resultIndex];

        /// <summary>The values of the current row.</summary>
        protected virtual object[] CurrentRow
        {
            get
            {
                if (Position < 0 || Position >= Current.Rows.Count)
                {
                    throw new InvalidOperationException("Es ist kein aktueller Datensatz vorhanden.");
                }
                return Current.Rows[Position];
            }
        }

        public override int Depth => 0;
        public override int FieldCount => Current.Names.Length;
        public override bool HasRows => RowCount > 0;
        public override bool IsClosed => closed;
        public override int RecordsAffected => recordsAffected;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        /// <summary>Number of rows the reader moves over.</summary>
        protected virtual int RowCount => Current.Rows.Count;

        public override bool Read()
        {
            if (Position < RowCount)
            {
                Position++;
            }
            return Position < RowCount;
        }

        public override bool NextResult()
        {
            if (resultIndex + 1 >= results.Count)
            {
                return false;
            }
            resultIndex++;
            Position = -1;
            return true;
        }

        public override void Close()
        {
            closed = true;
        }

        public override DataTable GetSchemaTable()
        {
            return Current.Schema?.Copy();
        }

        public override string GetName(int ordinal) => Current.Names[ordinal];
        public override Type GetFieldType(int ordinal) => Current.Types[ordinal];
        public override string GetDataTypeName(int ordinal) => Current.TypeNames[ordinal];

        public override int GetOrdinal(string name)
        {
            int ordinal = Array.FindIndex(Current.Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (ordinal < 0)
            {
                throw new IndexOutOfRangeException(name);
            }
            return ordinal;
        }

        public override object GetValue(int ordinal) => CurrentRow[ordinal] ?? DBNull.Value;

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        public override bool IsDBNull(int ordinal) => GetValue(ordinal) is DBNull;
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal));
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal));
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal));
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal));
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal));
        public override Guid GetGuid(int ordinal) => GetValue(ordinal) is Guid guid ? guid : new Guid(GetString(ordinal));
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
        public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal));

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var data = (byte[])GetValue(ordinal);
            if (buffer == null)
            {
                return data.Length;
            }
            int count = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            string data = GetString(ordinal);
            if (buffer == null)
            {
                return data.Length;
            }
            int count = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            data.CopyTo((int)dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
    }
}
