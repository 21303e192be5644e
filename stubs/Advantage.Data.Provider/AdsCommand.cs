// Stand-in for Advantage.Data.Provider.AdsCommand: runs the (translated) statement on the
// connection's SQLite database with its ":name" parameters bound; readers are filled from the
// real rows. ProgressMessage is offered for the callers' handlers; SQLite reports no progress.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Advantage.Data.Provider
{
    public class AdsCommand : DbCommand
    {
        private static readonly Regex SingleTable = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(""[^""]+""|\[[^\]]+\]|[\w.$]+)(\s+WHERE\s+[^;]*)?\s*;?\s*$", RegexOptions.IgnoreCase);
        private readonly AdsParameterCollection parameters = new AdsParameterCollection();

        public AdsCommand(string commandText, AdsConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public event EventHandler<AdsInfoMessageEventArgs> ProgressMessage;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new AdsConnection Connection { get; set; }
        public new AdsParameterCollection Parameters => parameters;
        public new AdsTransaction Transaction { get; set; }

        protected override DbConnection DbConnection
        {
            get => Connection;
            set => Connection = (AdsConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => parameters;

        protected override DbTransaction DbTransaction
        {
            get => Transaction;
            set => Transaction = (AdsTransaction)value;
        }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => new AdsParameter();

        public override int ExecuteNonQuery()
        {
            using (SqliteCommand command = CreateSqliteCommand(CommandText))
            {
                return Run(command.ExecuteNonQuery);
            }
        }

        public override object ExecuteScalar()
        {
            using (SqliteCommand command = CreateSqliteCommand(CommandText))
            {
                return Run(command.ExecuteScalar);
            }
        }

        public new AdsDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

        public new AdsDataReader ExecuteReader(CommandBehavior behavior)
        {
            using (SqliteCommand command = CreateSqliteCommand(CommandText))
            {
                return Run(() =>
                {
                    using (SqliteDataReader reader = command.ExecuteReader(behavior & ~CommandBehavior.CloseConnection))
                    {
                        return new AdsDataReader(reader);
                    }
                });
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

        public AdsExtendedReader ExecuteExtendedReader() => ExecuteExtendedReader(CommandBehavior.Default);

        /// <summary>
        /// A navigable, editable reader over "SELECT * FROM table [WHERE …]": the record numbers are
        /// the table's row ids; other statements give a reader that can only be read.
        /// </summary>
        public AdsExtendedReader ExecuteExtendedReader(CommandBehavior behavior)
        {
            Match match = SingleTable.Match(CommandText ?? string.Empty);
            if (!match.Success)
            {
                return new AdsExtendedReader(ExecuteReader(behavior), null, null, null);
            }
            string table = match.Groups[1].Value;
            string recordNumbers = "SELECT rowid FROM " + table + match.Groups[2].Value + ";";
            using (SqliteCommand command = CreateSqliteCommand(CommandText))
            using (SqliteCommand numbers = CreateSqliteCommand(recordNumbers))
            {
                return Run(() =>
                {
                    AdsDataReader schema;
                    using (SqliteDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                    {
                        schema = new AdsDataReader(reader);
                    }
                    var list = new System.Collections.Generic.List<long>();
                    using (SqliteDataReader reader = numbers.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(reader.GetInt64(0));
                        }
                    }
                    return new AdsExtendedReader(schema, Connection, table, list);
                });
            }
        }

        internal SqliteCommand CreateSqliteCommand(string sql)
        {
            if (Connection == null)
            {
                throw new InvalidOperationException("Dem Befehl ist keine Verbindung zugeordnet.");
            }
            var command = new SqliteCommand(AdsSql.Translate(sql, Connection), Connection.Inner)
            {
                CommandTimeout = CommandTimeout,
                Transaction = Transaction?.Inner,
            };
            foreach (AdsParameter parameter in parameters)
            {
                string name = string.IsNullOrEmpty(parameter.ParameterName) ? null : AdsParameterCollection.Normalize(parameter.ParameterName);
                command.Parameters.Add(new SqliteParameter(name, parameter.Value ?? DBNull.Value));
            }
            return command;
        }

        /// <summary>SQLite errors surface as the provider's exception.</summary>
        internal static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException e)
            {
                throw new AdsException(e.Message, AdsException.SqlError, e);
            }
        }
    }
}
