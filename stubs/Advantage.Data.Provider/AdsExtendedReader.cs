// Stand-in for Advantage.Data.Provider.AdsExtendedReader: a navigable reader over the records of
// one table ("SELECT * FROM table [WHERE …]") that reads each record afresh when it moves, edits
// and appends records and takes record locks. Record numbers are SQLite row ids; a lock belongs to
// the connection and makes LockRecord/WriteRecord/DeleteRecord of every other connection fail with
// error 5035 until it is released (UnlockRecord, closing the reader or the connection).
using System;
using System.Collections.Generic;
using System.Data;

namespace Advantage.Data.Provider
{
    public class AdsExtendedReader : AdsDataReader
    {
        private readonly AdsConnection connection;
        private readonly string table;
        private readonly List<long> recordNumbers;
        private readonly HashSet<string> ownLocks = new HashSet<string>();
        private readonly HashSet<int> changed = new HashSet<int>();
        private object[] record;

        internal AdsExtendedReader(AdsDataReader source, AdsConnection connection, string table, List<long> recordNumbers) : base(source)
        {
            this.connection = connection;
            this.table = table;
            this.recordNumbers = recordNumbers;
        }

        private bool IsTable => recordNumbers != null;

        protected override int RowCount => IsTable ? recordNumbers.Count : base.RowCount;

        protected override object[] CurrentRow => IsTable ? record ?? throw new InvalidOperationException("Es ist kein aktueller Datensatz vorhanden.") : base.CurrentRow;

        public int RecordNumber => IsTable ? (int)recordNumbers[CheckPosition()] : CheckPosition() + 1;

        public override bool Read()
        {
            while (Position + 1 < RowCount)
            {
                Position++;
                if (Fetch())
                {
                    return true;
                }
            }
            Position = RowCount;
            record = null;
            return false;
        }

        public bool ReadPrevious()
        {
            while (Position > 0)
            {
                Position--;
                if (Fetch())
                {
                    return true;
                }
            }
            Position = -1;
            record = null;
            return false;
        }

        public void GotoBOF()
        {
            Position = -1;
            record = null;
        }

        public void GotoBottom()
        {
            Position = RowCount;
            ReadPrevious();
        }

        public bool IsRecordLocked()
        {
            return IsTable && Position >= 0 && Position < RowCount && RecordLocks.IsLockedBy(LockKey, connection);
        }

        public void LockRecord()
        {
            string key = LockKey;
            if (RecordLocks.IsLockedBy(key, connection))
            {
                return;
            }
            if (!RecordLocks.TryLock(key, connection))
            {
                throw new AdsException(string.Format("Der Datensatz {0} in '{1}' ist von einem anderen Benutzer gesperrt.", RecordNumber, table), AdsException.RecordLocked);
            }
            ownLocks.Add(key);
            Fetch();
        }

        public void UnlockRecord()
        {
            string key = LockKey;
            RecordLocks.Unlock(key, connection);
            ownLocks.Remove(key);
        }

        public void SetValue(int ordinal, object value)
        {
            CheckTable();
            CurrentRow[ordinal] = value ?? DBNull.Value;
            changed.Add(ordinal);
        }

        public void SetInt32(int ordinal, int value) => SetValue(ordinal, value);

        /// <summary>Writes the values set on the current record to the table.</summary>
        public void WriteRecord()
        {
            CheckWritable();
            if (changed.Count == 0)
            {
                return;
            }
            var command = new AdsCommand(null, connection);
            var assignments = new List<string>();
            foreach (int ordinal in changed)
            {
                assignments.Add("\"" + GetName(ordinal).Replace("\"", "\"\"") + "\" = :p" + ordinal);
                command.Parameters.Add(new AdsParameter("p" + ordinal, CurrentRow[ordinal]));
            }
            command.Parameters.Add(new AdsParameter("recno", recordNumbers[Position]));
            command.CommandText = "UPDATE " + table + " SET " + string.Join(", ", assignments) + " WHERE rowid = :recno;";
            command.ExecuteNonQuery();
            changed.Clear();
        }

        /// <summary>Adds an empty record to the table and makes it the current one.</summary>
        public void AppendRecord()
        {
            CheckTable();
            var command = new AdsCommand("INSERT INTO " + table + " DEFAULT VALUES;", connection);
            command.ExecuteNonQuery();
            command.CommandText = "SELECT last_insert_rowid();";
            recordNumbers.Add(Convert.ToInt64(command.ExecuteScalar()));
            Position = recordNumbers.Count - 1;
            Fetch();
        }

        /// <summary>Deletes the current record; the reader stays on it until it moves.</summary>
        public void DeleteRecord()
        {
            CheckWritable();
            var command = new AdsCommand("DELETE FROM " + table + " WHERE rowid = :recno;", connection);
            command.Parameters.Add(new AdsParameter("recno", recordNumbers[Position]));
            command.ExecuteNonQuery();
        }

        public override void Close()
        {
            foreach (string key in ownLocks)
            {
                RecordLocks.Unlock(key, connection);
            }
            ownLocks.Clear();
            base.Close();
        }

        private string LockKey
        {
            get
            {
                CheckTable();
                return RecordLocks.Key(connection, table, recordNumbers[CheckPosition()]);
            }
        }

        private int CheckPosition()
        {
            if (Position < 0 || Position >= RowCount)
            {
                throw new InvalidOperationException("Es ist kein aktueller Datensatz vorhanden.");
            }
            return Position;
        }

        private void CheckTable()
        {
            if (!IsTable)
            {
                throw new NotSupportedException("Nur die Datensätze einer Tabelle können bearbeitet werden.");
            }
        }

        private void CheckWritable()
        {
            if (RecordLocks.IsLockedByOther(LockKey, connection))
            {
                throw new AdsException(string.Format("Der Datensatz {0} in '{1}' ist von einem anderen Benutzer gesperrt.", RecordNumber, table), AdsException.RecordLocked);
            }
        }

        /// <summary>Reads the current record from the table; false when it no longer exists.</summary>
        private bool Fetch()
        {
            changed.Clear();
            if (!IsTable)
            {
                return Position >= 0 && Position < RowCount;
            }
            record = null;
            var command = new AdsCommand("SELECT * FROM " + table + " WHERE rowid = :recno;", connection);
            command.Parameters.Add(new AdsParameter("recno", recordNumbers[Position]));
            using (AdsDataReader reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    record = new object[reader.FieldCount];
                    reader.GetValues(record);
                }
            }
            return record != null;
        }
    }
}
