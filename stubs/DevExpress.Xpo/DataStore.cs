// Stands in for DevExpress XPO: data layers, the statement model they pass to a data store, and the
// in-memory data store (tables of rows, shared by every session of a data layer, saved to and read
// from XML).
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo.DB
{
    public enum AutoCreateOption { DatabaseAndSchema, SchemaOnly, None, SchemaAlreadyExists }

    /// <summary>Answers select statements and applies insert, update and delete statements.</summary>
    public interface IDataStore
    {
        AutoCreateOption AutoCreateOption { get; }
        SelectedData SelectData(params SelectStatement[] selects);
        ModificationResult ModifyData(params ModificationStatement[] dmlStatements);
    }

    public class DBTable
    {
        public DBTable(string name) { Name = name; }
        public string Name { get; set; }
    }

    /// <summary>A column of the table that a statement names by its alias.</summary>
    public class QueryOperand : CriteriaOperator
    {
        public QueryOperand(string columnName, string nodeAlias)
        {
            ColumnName = columnName;
            NodeAlias = nodeAlias;
        }

        public string ColumnName { get; set; }
        public string NodeAlias { get; set; }
    }

    /// <summary>A sub-query inside a condition.</summary>
    public class QuerySubQueryContainer : CriteriaOperator
    {
        public BaseStatement Node { get; set; }
    }

    public abstract class BaseStatement
    {
        protected BaseStatement(DBTable table, string alias)
        {
            Table = table;
            Alias = alias;
        }

        public DBTable Table { get; set; }
        public string Alias { get; set; }
        public CriteriaOperator Condition { get; set; }
        public List<CriteriaOperator> Operands { get; } = new List<CriteriaOperator>();
    }

    /// <summary>Selects the operand columns of the rows that fit the condition.</summary>
    public class SelectStatement : BaseStatement
    {
        public SelectStatement(DBTable table, string alias) : base(table, alias) { }
    }

    public abstract class ModificationStatement : BaseStatement
    {
        protected ModificationStatement(DBTable table, string alias) : base(table, alias) { }
        public List<OperandValue> Parameters { get; } = new List<OperandValue>();
    }

    public class InsertStatement : ModificationStatement
    {
        public InsertStatement(DBTable table, string alias, IEnumerable<string> columns, IEnumerable<object> values) : base(table, alias)
        {
            Operands.AddRange(columns.Select(c => new QueryOperand(c, alias)));
            Parameters.AddRange(values.Select(v => new OperandValue(v)));
        }
    }

    public class UpdateStatement : ModificationStatement
    {
        public UpdateStatement(DBTable table, string alias, IEnumerable<string> columns, IEnumerable<object> values, CriteriaOperator condition)
            : base(table, alias)
        {
            Operands.AddRange(columns.Select(c => new QueryOperand(c, alias)));
            Parameters.AddRange(values.Select(v => new OperandValue(v)));
            Condition = condition;
        }
    }

    public class DeleteStatement : ModificationStatement
    {
        public DeleteStatement(DBTable table, string alias, CriteriaOperator condition) : base(table, alias) { Condition = condition; }
    }

    public class ModificationResult
    {
        public ModificationResult(int rowsAffected) { RowsAffected = rowsAffected; }
        public int RowsAffected { get; }
    }

    public class SelectStatementResultRow
    {
        public SelectStatementResultRow(object[] values) { Values = values; }
        public object[] Values { get; }
    }

    public class SelectStatementResult
    {
        public SelectStatementResult(params SelectStatementResultRow[] rows) { Rows = rows; }
        public SelectStatementResultRow[] Rows { get; }
    }

    /// <summary>One result per select statement, in order.</summary>
    public class SelectedData
    {
        public SelectedData(params SelectStatementResult[] resultSet) { ResultSet = resultSet; }
        public SelectStatementResult[] ResultSet { get; }
    }

    /// <summary>
    /// Keeps tables of rows in memory. Every session of the data layers built on one store sees
    /// what any of them committed. WriteXml and ReadXml save and restore the whole store.
    /// </summary>
    public class InMemoryDataStore : IDataStore
    {
        private readonly Dictionary<string, List<Dictionary<string, object>>> tables =
            new Dictionary<string, List<Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);

        public InMemoryDataStore() : this(AutoCreateOption.DatabaseAndSchema) { }
        public InMemoryDataStore(AutoCreateOption autoCreateOption) { AutoCreateOption = autoCreateOption; }

        public AutoCreateOption AutoCreateOption { get; }

        private List<Dictionary<string, object>> Table(string name) =>
            tables.TryGetValue(name, out var rows) ? rows : tables[name] = new List<Dictionary<string, object>>();

        private static bool Fits(CriteriaOperator condition, Dictionary<string, object> row) =>
            ReferenceEquals(condition, null)
            || CriteriaEvaluator.IsTrue(CriteriaEvaluator.Evaluate(condition, c => row.TryGetValue(c, out var v) ? v : null));

        public SelectedData SelectData(params SelectStatement[] selects)
        {
            lock (tables)
                return new SelectedData(selects.Select(s => new SelectStatementResult(Table(s.Table.Name)
                    .Where(r => Fits(s.Condition, r))
                    .Select(r => new SelectStatementResultRow(s.Operands.Select(o =>
                        o is QueryOperand q && r.TryGetValue(q.ColumnName, out var v) ? v : null).ToArray())).ToArray())).ToArray());
        }

        public ModificationResult ModifyData(params ModificationStatement[] dmlStatements)
        {
            int count = 0;
            lock (tables)
                foreach (var s in dmlStatements)
                {
                    var rows = Table(s.Table.Name);
                    if (s is DeleteStatement) count += rows.RemoveAll(r => Fits(s.Condition, r));
                    else
                    {
                        var targets = s is InsertStatement ? new List<Dictionary<string, object>> { new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) }
                            : rows.Where(r => Fits(s.Condition, r)).ToList();
                        foreach (var row in targets)
                            for (int i = 0; i < s.Operands.Count; i++) row[((QueryOperand)s.Operands[i]).ColumnName] = s.Parameters[i].Value;
                        if (s is InsertStatement) rows.AddRange(targets);
                        count += targets.Count;
                    }
                }
            return new ModificationResult(count);
        }

        public void WriteXml(string fileName)
        {
            lock (tables)
                new XElement("InMemoryDataStore", tables.Select(t => new XElement("Table", new XAttribute("Name", t.Key),
                    t.Value.Select(row => new XElement("Row", row.Where(c => c.Value != null)
                        .Select(c => { var e = Wire.Value("Column", c.Value); e.SetAttributeValue("Name", c.Key); return e; }))))))
                .Save(fileName);
        }

        /// <summary>Replaces the store's content with the file's.</summary>
        public void ReadXml(string fileName)
        {
            var root = XElement.Load(fileName);
            lock (tables)
            {
                tables.Clear();
                foreach (var table in root.Elements("Table"))
                    Table((string)table.Attribute("Name")).AddRange(table.Elements("Row").Select(row =>
                        row.Elements("Column").ToDictionary(c => (string)c.Attribute("Name"), Wire.ReadValue, StringComparer.OrdinalIgnoreCase)));
            }
        }
    }

    /// <summary>
    /// Base of providers that talk to a SQL database over ADO.NET; xpoSwitch (Info) traces each
    /// statement run.
    /// </summary>
    public abstract class ConnectionProviderSql : IDataStore
    {
        private static readonly TraceSwitch xpoSwitch = new TraceSwitch("XPO", "Traces the statements sent to the database.");

        public IDbConnection Connection { get; protected set; }
        public abstract AutoCreateOption AutoCreateOption { get; }
        public abstract SelectedData SelectData(params SelectStatement[] selects);
        public abstract ModificationResult ModifyData(params ModificationStatement[] dmlStatements);

        /// <summary>A command on the open connection.</summary>
        public virtual IDbCommand CreateCommand()
        {
            if (Connection.State != ConnectionState.Open) Connection.Open();
            return Connection.CreateCommand();
        }

        protected IDbCommand CreateCommand(string sql, string[] parameterNames, object[] parameterValues)
        {
            var command = CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < (parameterNames?.Length ?? 0); i++)
            {
                var p = command.CreateParameter();
                p.ParameterName = parameterNames[i];
                p.Value = Bindable(parameterValues[i]);
                command.Parameters.Add(p);
            }
            Trace.WriteLineIf(xpoSwitch.TraceInfo, sql, "XPO");
            return command;
        }

        /// <summary>Values the database takes as they are; others as text.</summary>
        private static object Bindable(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is TimeSpan || value is char) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (value is uint || value is ulong || value is ushort || value is sbyte) return Convert.ToInt64(value);
            return value;
        }

        public int ExecuteNonQuery(string sql, string[] parameterNames, object[] parameterValues)
        {
            using (var command = CreateCommand(sql, parameterNames, parameterValues))
                try { return command.ExecuteNonQuery(); }
                catch (Exception e) { throw new Exceptions.SqlExecutionErrorException(sql, string.Join(", ", parameterNames ?? new string[0]), e); }
        }

        /// <summary>The rows of a query; with metadata, result 0 lists (column name, "", type name) and result 1 holds the rows.</summary>
        public SelectedData ExecuteQuery(string sql, string[] parameterNames, object[] parameterValues, bool withMetadata)
        {
            using (var command = CreateCommand(sql, parameterNames, parameterValues))
            using (var reader = command.ExecuteReader())
            {
                var rows = new List<SelectStatementResultRow>();
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(new SelectStatementResultRow(values.Select(v => v is DBNull ? null : v).ToArray()));
                }
                var data = new SelectStatementResult(rows.ToArray());
                if (!withMetadata) return new SelectedData(data);
                var columns = Enumerable.Range(0, reader.FieldCount)
                    .Select(i => new SelectStatementResultRow(new object[] { reader.GetName(i), string.Empty, reader.GetFieldType(i).Name })).ToArray();
                return new SelectedData(new SelectStatementResult(columns), data);
            }
        }
    }
}

namespace DevExpress.Xpo.DB.Exceptions
{
    public class SqlExecutionErrorException : Exception
    {
        public SqlExecutionErrorException(string sql, string parameters, Exception innerException)
            : base($"Executing '{sql}' ({parameters}) failed: {innerException?.Message}", innerException) { }
    }
}

namespace DevExpress.Xpo
{
    /// <summary>Passes statements from sessions to a data store.</summary>
    public interface IDataLayer : IDisposable
    {
        XPDictionary Dictionary { get; }
        SelectedData SelectData(params SelectStatement[] selects);
        ModificationResult ModifyData(params ModificationStatement[] dmlStatements);
    }

    /// <summary>A layer between sessions and a remote data source.</summary>
    public interface IObjectLayer
    {
        XPDictionary Dictionary { get; }
        SelectedData SelectData(params SelectStatement[] selects);
        ModificationResult ModifyData(params ModificationStatement[] dmlStatements);
    }

    public class SimpleDataLayer : IDataLayer
    {
        public SimpleDataLayer(IDataStore provider) : this(null, provider) { }

        public SimpleDataLayer(XPDictionary dictionary, IDataStore provider)
        {
            Dictionary = dictionary ?? new ReflectionDictionary();
            ConnectionProvider = provider;
        }

        public XPDictionary Dictionary { get; }
        public IDataStore ConnectionProvider { get; }
        public AutoCreateOption AutoCreateOption => ConnectionProvider.AutoCreateOption;
        public virtual IDbConnection Connection => (DataCacheRoot.Innermost(ConnectionProvider) as ConnectionProviderSql)?.Connection;

        public virtual SelectedData SelectData(params SelectStatement[] selects) => ConnectionProvider.SelectData(selects);
        public virtual ModificationResult ModifyData(params ModificationStatement[] dmlStatements) => ConnectionProvider.ModifyData(dmlStatements);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>A data layer that several threads may use at once: statements run one at a time.</summary>
    public class ThreadSafeDataLayer : SimpleDataLayer
    {
        private readonly object sync = new object();

        public ThreadSafeDataLayer(XPDictionary dictionary, IDataStore provider) : base(dictionary, provider) { }

        public override SelectedData SelectData(params SelectStatement[] selects)
        {
            lock (sync) return base.SelectData(selects);
        }

        public override ModificationResult ModifyData(params ModificationStatement[] dmlStatements)
        {
            lock (sync) return base.ModifyData(dmlStatements);
        }
    }

    /// <summary>Defaults for sessions created without a layer.</summary>
    public static class XpoDefault
    {
        private static Session session;

        public static IDataLayer DataLayer { get; set; }
        public static IObjectLayer ObjectLayer { get; set; }
        public static XPDictionary Dictionary { get; set; } = new ReflectionDictionary();

        /// <summary>Created on first use over the default data layer.</summary>
        public static Session Session
        {
            get => session ?? (session = new Session());
            set => session = value;
        }

        public static XPDictionary GetDictionary() => Dictionary;

        /// <summary>The default data layer; without one, a layer over a new in-memory store.</summary>
        internal static IDataLayer GetDataLayer() =>
            DataLayer ?? (DataLayer = new SimpleDataLayer(Dictionary, new InMemoryDataStore()));
    }
}
