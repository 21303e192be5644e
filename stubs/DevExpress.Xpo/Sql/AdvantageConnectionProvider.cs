// Stands in for DevExpress XPO's Advantage connection provider (the SQL side of the store): the
// statements of sessions run as Advantage SQL on the given connection. Tables and columns are
// created as objects are written when the AutoCreateOption allows it (column types from the class's
// members, its key as primary key); columns a table lacks are left out of writes and read as null.
// Conditions that have no SQL form are applied to the rows in memory.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB.Exceptions;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo.DB
{
    public class AdvantageConnectionProvider : ConnectionProviderSql
    {
        private readonly AutoCreateOption autoCreateOption;
        private readonly XPDictionary schemaDictionary = new ReflectionDictionary();
        private IDbTransaction transaction;

        public AdvantageConnectionProvider(IDbConnection connection, AutoCreateOption autoCreateOption)
        {
            Connection = connection;
            this.autoCreateOption = autoCreateOption;
            if (Connection.State != ConnectionState.Open) Connection.Open();
        }

        public override AutoCreateOption AutoCreateOption => autoCreateOption;

        public string ConnectionString => Connection.ConnectionString;

        private bool CanCreateSchema => autoCreateOption == AutoCreateOption.DatabaseAndSchema || autoCreateOption == AutoCreateOption.SchemaOnly;

        /// <summary>A command on the open connection, in the running transaction.</summary>
        public override IDbCommand CreateCommand()
        {
            var command = base.CreateCommand();
            command.Transaction = transaction;
            return command;
        }

        public override SelectedData SelectData(params SelectStatement[] selects) =>
            new SelectedData(selects.Select(Select).ToArray());

        private SelectStatementResult Select(SelectStatement select)
        {
            var columns = GetColumns(select.Table.Name);
            if (columns == null) return new SelectStatementResult();
            var names = select.Operands.Select(o => ((QueryOperand)o).ColumnName).ToList();
            var parameters = new List<object>();
            string where = null;
            bool inSql = ReferenceEquals(select.Condition, null) || TryWhere(select.Condition, columns, parameters, out where);
            var sql = new StringBuilder("SELECT ");
            sql.Append(inSql ? string.Join(", ", names.Select(n => columns.Contains(n) ? Quote(n) : "NULL")) : "*");
            sql.Append(" FROM ").Append(Quote(select.Table.Name));
            if (where != null) sql.Append(" WHERE ").Append(where);
            var rows = new List<SelectStatementResultRow>();
            foreach (var values in Query(sql.Append(";").ToString(), parameters, out var fields))
            {
                if (inSql)
                {
                    rows.Add(new SelectStatementResultRow(values));
                    continue;
                }
                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < fields.Length; i++) row[fields[i]] = values[i];
                if (CriteriaEvaluator.IsTrue(CriteriaEvaluator.Evaluate(select.Condition, c => row.TryGetValue(c, out var v) ? v : null)))
                    rows.Add(new SelectStatementResultRow(names.Select(n => row.TryGetValue(n, out var v) ? v : null).ToArray()));
            }
            return new SelectStatementResult(rows.ToArray());
        }

        /// <summary>Runs the statements in one transaction (or in the one already running).</summary>
        public override ModificationResult ModifyData(params ModificationStatement[] dmlStatements)
        {
            bool own = transaction == null;
            if (own)
            {
                if (Connection.State != ConnectionState.Open) Connection.Open();
                transaction = Connection.BeginTransaction();
            }
            try
            {
                int count = dmlStatements.Sum(Modify);
                if (own) transaction.Commit();
                return new ModificationResult(count);
            }
            catch
            {
                if (own) transaction.Rollback();
                throw;
            }
            finally
            {
                if (own)
                {
                    transaction.Dispose();
                    transaction = null;
                }
            }
        }

        private int Modify(ModificationStatement statement)
        {
            string table = statement.Table.Name;
            var names = statement.Operands.Select(o => ((QueryOperand)o).ColumnName).ToList();
            var values = statement.Parameters.Select(p => p.Value).ToList();
            if (CanCreateSchema && !(statement is DeleteStatement)) UpdateSchema(table, names, values);
            var columns = GetColumns(table) ?? new HashSet<string>(names, StringComparer.OrdinalIgnoreCase);
            var kept = Enumerable.Range(0, names.Count).Where(i => columns.Contains(names[i])).ToList();
            var parameters = kept.Select(i => values[i]).ToList();
            string sql;
            if (statement is InsertStatement)
                sql = $"INSERT INTO {Quote(table)} ({string.Join(", ", kept.Select(i => Quote(names[i])))}) VALUES ({string.Join(", ", kept.Select((i, n) => ":p" + n))});";
            else
            {
                if (!TryWhere(statement.Condition, columns, parameters, out string where))
                    throw new NotSupportedException($"The condition '{statement.Condition}' has no SQL form.");
                sql = statement is DeleteStatement
                    ? $"DELETE FROM {Quote(table)} WHERE {where};"
                    : $"UPDATE {Quote(table)} SET {string.Join(", ", kept.Select((i, n) => Quote(names[i]) + " = :p" + n))} WHERE {where};";
            }
            return ExecuteNonQuery(sql, parameters.Select((v, n) => ":p" + n).ToArray(), parameters.ToArray());
        }

        /// <summary>
        /// Creates the table, or adds the columns it lacks, for a row written by a class (named in the
        /// class column): column types come from the class's members, else from the values.
        /// </summary>
        private void UpdateSchema(string table, List<string> names, List<object> values)
        {
            int classIndex = names.FindIndex(n => n == Session.ClassColumn);
            var classInfo = classIndex < 0 || !(values[classIndex] is string className) ? null : schemaDictionary.QueryClassInfo(string.Empty, className);
            var members = classInfo?.PersistentProperties.Cast<XPMemberInfo>().SelectMany(m => m.ColumnMembers).ToList() ?? new List<XPMemberInfo>();
            string ColumnType(int i)
            {
                var member = members.FirstOrDefault(m => string.Equals(m.MappingField, names[i], StringComparison.OrdinalIgnoreCase));
                return member != null ? SqlType(member) : SqlType(values[i]?.GetType() ?? typeof(string), 254);
            }
            var columns = GetColumns(table);
            if (columns == null)
            {
                var definitions = names.Select((n, i) => Quote(n) + " " + ColumnType(i)).ToList();
                var key = classInfo?.KeyProperty?.ColumnMembers.Select(m => Quote(m.MappingField)).ToList();
                if (key != null) definitions.Add($"PRIMARY KEY ({string.Join(", ", key)})");
                ExecuteNonQuery($"CREATE TABLE {Quote(table)} ({string.Join(", ", definitions)});", null, null);
                return;
            }
            for (int i = 0; i < names.Count; i++)
                if (!columns.Contains(names[i]))
                    ExecuteNonQuery($"ALTER TABLE {Quote(table)} ADD COLUMN {Quote(names[i])} {ColumnType(i)};", null, null);
        }

        private static string SqlType(XPMemberInfo member)
        {
            if (member.ReferenceType?.KeyProperty is XPMemberInfo key) return SqlType(key);
            int size = (member.FindAttributeInfo(typeof(SizeAttribute)) as SizeAttribute)?.Size ?? 100;
            return SqlType(member.Converter?.StorageType ?? member.MemberType, size);
        }

        private static string SqlType(Type type, int size)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum) type = Enum.GetUnderlyingType(type);
            if (type == typeof(string)) return size <= 0 ? "MEMO" : $"VARCHAR({size})";
            if (type == typeof(int) || type == typeof(short) || type == typeof(ushort) || type == typeof(byte) || type == typeof(sbyte)) return "INT";
            if (type == typeof(long) || type == typeof(uint) || type == typeof(ulong)) return "BIGINT";
            if (type == typeof(bool)) return "BIT";
            if (type == typeof(DateTime)) return "DATETIME";
            if (type == typeof(decimal)) return "MONEY";
            if (type == typeof(double) || type == typeof(float)) return "DOUBLE";
            if (type == typeof(Guid)) return "GUID";
            if (type == typeof(byte[])) return "BLOB";
            return "VARCHAR(254)";
        }

        /// <summary>The table's column names, or null when there is no such table.</summary>
        private HashSet<string> GetColumns(string table)
        {
            var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in Query("SELECT Name FROM SYSTEM.COLUMNS WHERE Parent = :p0;", new List<object> { table }, out _))
                columns.Add((string)row[0]);
            return columns.Count == 0 ? null : columns;
        }

        private List<object[]> Query(string sql, List<object> parameters, out string[] fields)
        {
            var names = parameters.Select((v, n) => ":p" + n).ToArray();
            try
            {
                using (var command = CreateCommand(sql, names, parameters.ToArray()))
                using (var reader = command.ExecuteReader())
                {
                    fields = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values.Select(v => v is DBNull ? null : v).ToArray());
                    }
                    return rows;
                }
            }
            catch (Exception e) when (!(e is SqlExecutionErrorException))
            {
                throw new SqlExecutionErrorException(sql, string.Join(", ", parameters), e);
            }
        }

        /// <summary>The SQL form of a condition over the table's columns; false when it has none.</summary>
        private static bool TryWhere(CriteriaOperator op, HashSet<string> columns, List<object> parameters, out string sql)
        {
            sql = null;
            switch (op)
            {
                case QueryOperand q:
                    sql = columns.Contains(q.ColumnName) ? Quote(q.ColumnName) : "NULL";
                    return true;
                case OperandProperty p:
                    sql = columns.Contains(p.PropertyName) ? Quote(p.PropertyName) : "NULL";
                    return true;
                case OperandValue v:
                    if (v.Value == null) sql = "NULL";
                    else
                    {
                        parameters.Add(v.Value);
                        sql = ":p" + (parameters.Count - 1);
                    }
                    return true;
                case BinaryOperator b:
                    if (!TryWhere(b.LeftOperand, columns, parameters, out string left) || !TryWhere(b.RightOperand, columns, parameters, out string right))
                        return false;
                    sql = right == "NULL" && b.OperatorType == BinaryOperatorType.Equal ? $"({left} IS NULL)"
                        : right == "NULL" && b.OperatorType == BinaryOperatorType.NotEqual ? $"({left} IS NOT NULL)"
                        : $"({left} {CriteriaWriter.BinaryTokens[(int)b.OperatorType]} {right})";
                    return true;
                case GroupOperator g:
                    var parts = new List<string>();
                    foreach (var operand in g.Operands.Where(o => !ReferenceEquals(o, null)))
                    {
                        if (!TryWhere(operand, columns, parameters, out string part)) return false;
                        parts.Add(part);
                    }
                    sql = parts.Count == 0 ? "(1 = 1)" : "(" + string.Join(g.OperatorType == GroupOperatorType.And ? " AND " : " OR ", parts) + ")";
                    return true;
                case UnaryOperator u:
                    if (!TryWhere(u.Operand, columns, parameters, out string operandSql)) return false;
                    sql = u.OperatorType == UnaryOperatorType.Not ? $"(NOT {operandSql})"
                        : u.OperatorType == UnaryOperatorType.IsNull ? $"({operandSql} IS NULL)" : $"(-{operandSql})";
                    return true;
                case InOperator i:
                    if (!TryWhere(i.LeftOperand, columns, parameters, out string inLeft)) return false;
                    var items = new List<string>();
                    foreach (var operand in i.Operands)
                    {
                        if (!TryWhere(operand, columns, parameters, out string item)) return false;
                        items.Add(item);
                    }
                    sql = items.Count == 0 ? "(1 = 0)" : $"({inLeft} IN ({string.Join(", ", items)}))";
                    return true;
                default:
                    return false;
            }
        }

        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    }
}
