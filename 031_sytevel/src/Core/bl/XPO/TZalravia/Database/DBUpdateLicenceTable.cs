/*
 * Repairs the _STATION licence table of the TZalravia database over its own Advantage connection,
 * after disconnecting the data layer's licence table, and calls AllocateLicence on that table once
 * the connection is closed. Execute runs the repair synchronously, while ExecuteAsync runs it on a
 * worker task and stores any error in Exception instead of throwing. Repair makes several passes
 * with one reader: it locks each record to check that no user is signed in, sets LICENCE 0 to 1,
 * collects records numbered above 255 that have a counter, merges each into its logical record,
 * and then deletes every record above 255 from the bottom. In test mode nothing is written or
 * deleted; the scan and the logging still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;

using Advantage.Data.Provider;

using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Progress;
using sytevel.Common.Extensions;
using System.Data.Common;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Common.Core;
namespace sytevel.Core.bl.XPO.TZalravia.Database
{
    public class DBUpdateLicenceTable : IProgress
    {
        #region Constants
        /// <summary>
        /// Column ordinals in _STATION as the reader returns them; GetInt32 and SetInt32 address
        /// columns by these positions, so they depend on the table's column order.
        /// </summary>
        private const int COLUMN_COUNTER = 0;
        private const int COLUMN_LICENCE = 1;
        private const int COLUMN_DIRTY = 2;
        private const int COLUMN_DIRTYLINK = 3;
        #endregion

        #region Variables
        double toDo;
        double done;
        #endregion

        #region Properties
        /// <summary>
        /// Progress ist ein Wert zwischen 0...100
        /// </summary>
        public double Progress
        {
            get
            {
                double retVal = 0;
                if (toDo > 0)
                {
                    retVal = (done / toDo) * 100.0;
                }
                return retVal;
            }
        }
        /// <summary>
        /// Gibt an, ob das Update noch läuft oder bereits abgeschlossen ist.
        /// </summary>
        public bool IsActive { get; private set; }        /// <summary>
        /// Gibt eine mögliche Exception zurück, die während der Ausführung geworfen wurde.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// When true, Repair only reads and logs: it skips the lock check, the LICENCE update, the
        /// record writes and the deletions.
        /// </summary>
        public bool IsTestMode { get; set; }

        #endregion

        #region Methods

        #region Public Methods
        /// <summary>
        /// Startet die Reparatur asynchron
        /// </summary>
        public async void ExecuteAsync()
        {
            // IsActive is set before the task starts, so a call made while a repair is running
            // returns without doing anything.
            if (!IsActive)
            {
                IsActive = true;
                await Task.Run(() =>
                {
                    // throwOnError is false because a failure cannot reach the caller of an async
                    // void method; it is kept in Exception instead.
                    Execute(throwOnError: false);
                });
            }
        }

        /// <summary>
        /// Startet die Reparatur
        /// </summary>
        public void Execute(bool throwOnError = true)
        {
            try
            {
                // Resetting done here makes Progress start again from 0 on every run.
                done = 0;
                toDo = 5;
                Logging.Write(string.Format("Update Licence Table ..."), LoggingSeverity.Information);
                if (IsTestMode)
                {
                    Logging.Write(string.Format("Using TestMode ..."), LoggingSeverity.Warning);
                }
                Repair();
                Logging.Write(string.Format("Update Licence Table finished successfully."), LoggingSeverity.Information);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                // With throwOnError the exception is rethrown to the caller; otherwise it is only
                // logged and stored.
                if (throwOnError) { throw ex; }
                else { Exception = ex; }
            }
            finally
            {
                // IsActive is cleared on success and on failure alike, so ExecuteAsync can start a
                // new run afterwards.
                IsActive = false;
            }
        }
        #endregion

        #region Private Methods
        private void Repair()
        {
            try
            {
                var tZalraviaDL = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>();

                // The licence table is disconnected before the separate connection opens it; if
                // Repair throws, the AllocateLicence call at the end is not reached.
                tZalraviaDL.LicenceTable.Disconnect();
                // The secure connection string of the data layer is turned into plain text for the
                // Advantage connection.
                using (AdsConnection aConn = new AdsConnection(tZalraviaDL.ConnectionString.ToUnsecureString()))
                {
                    aConn.Open();
                    // One extended reader covers the whole table and is reused for every pass by
                    // rewinding it; it is also used to write and delete records.
                    using (AdsCommand aCmd = new AdsCommand("SELECT * FROM [_STATION];", aConn))
                    {
                        using (AdsExtendedReader reader = aCmd.ExecuteExtendedReader())
                        {
                            List<LicenceRecord> invalidLicenceRecords = new List<LicenceRecord>();

                            //lock all users (in productive only; in test mode no records will be changed)
                            if (!IsTestMode)
                            {
                                try
                                {
                                    // LockRecord fails on a record that another user still holds;
                                    // any such failure becomes an InvalidOperationException and
                                    // ends the repair before any change is made.
                                    reader.GotoBOF();
                                    while (reader.Read())
                                    {
                                        reader.LockRecord();
                                        reader.UnlockRecord();
                                    }
                                }
                                catch (Exception exUserLocked)
                                {
                                    throw new InvalidOperationException(string.Format("Es ist noch mindestens 1 Benutzer angemeldet.", exUserLocked));
                                }
                            }
                            done++;

                            //remove any hard connection
                            if (!IsTestMode)
                            {
                                // Sets LICENCE from 0 to 1 on every row through a separate command
                                // on the same connection.
                                using (AdsCommand aCmdA = new AdsCommand("UPDATE [_STATION] SET LICENCE = 1 WHERE LICENCE = 0", aConn))
                                {
                                    aCmdA.ExecuteNonQuery();
                                }
                            }
                            done++;

                            //check invalid stationrecords (record > 255 & counter > 0)
                            reader.GotoBOF();
                            while (reader.Read())
                            {
                                LicenceRecord rec = new LicenceRecord();
                                rec.Record = reader.RecordNumber;
                                // Null columns leave the field at 0, so a row with a null counter
                                // is never collected.
                                if (!reader.IsDBNull(COLUMN_COUNTER))
                                {
                                    rec.Counter = reader.GetInt32(COLUMN_COUNTER);
                                }
                                if (!reader.IsDBNull(COLUMN_LICENCE))
                                {
                                    rec.Licence = reader.GetInt32(COLUMN_LICENCE);
                                }
                                if (!reader.IsDBNull(COLUMN_DIRTY))
                                {
                                    rec.Dirty = reader.GetInt32(COLUMN_DIRTY);
                                }
                                if (!reader.IsDBNull(COLUMN_DIRTYLINK))
                                {
                                    rec.DirtyLink = reader.GetInt32(COLUMN_DIRTYLINK);
                                }

                                // Only physical records numbered above 255 with a positive counter
                                // are collected for merging.
                                if (rec.Record > 255 && rec.Counter > 0)
                                {
                                    invalidLicenceRecords.Add(rec);
                                    // Station and LogicalRecord in this line are derived from the
                                    // record number by LicenceRecord.
                                    Logging.Write(string.Format("found  record: '{0}', counter: '{1}', licence: '{2}', dirty: '{3}', dirtylink: '{4}', station: '{5}', logicalrecord: '{6}'", rec.Record, rec.Counter, rec.Licence, rec.Dirty, rec.DirtyLink, rec.Station, rec.LogicalRecord), LoggingSeverity.Information);
                                    toDo++;
                                }
                            }
                            done++;

                            //correct invalid logical stationrecords (recordcounter > 255)
                            foreach (LicenceRecord invalidRecord in invalidLicenceRecords.Reverse<LicenceRecord>())
                            {
                                if (invalidRecord.Record <= 255) { break; }
                                // UpdateLicenceRecord rewinds the reader, so the scan position is
                                // lost; the collected records are held in the list, which is
                                // walked from its last entry back to its first.
                                UpdateLicenceRecord(reader, invalidRecord);
                                done++;
                            }

                            //remove station records that are no longer used (bottom to top) (Die Tabelle wird belegt mit _STATION, wenn ein User arbeitet, dann wird der Record wieder gelöscht)
                            if (!IsTestMode)
                            {
                                int deleted = 0;

                                // Deletion walks from the last record upwards with ReadPrevious
                                // and removes every record above 255, whether or not it was
                                // collected.
                                reader.GotoBottom();
                                do
                                {
                                    if (reader.RecordNumber > 255)
                                    {
                                        reader.DeleteRecord();
                                        deleted++;
                                    }
                                } while (reader.ReadPrevious());
                                Logging.Write(string.Format("deleted '{0}' invalid Stationrecords.", deleted), LoggingSeverity.Information);
                            }
                            done++;
                        }
                    }
                    aConn.Close();
                }

                tZalraviaDL.LicenceTable.AllocateLicence();

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rescans the table from the start for the record whose number equals LogicalRecord and
        /// merges into it: the higher counter wins, and Dirty and DirtyLink are copied only where
        /// the target holds 0 and the source a positive value.
        /// </summary>
        private void UpdateLicenceRecord(AdsExtendedReader reader, LicenceRecord licenceRecord)
        {
            try
            {
                //find correct record
                reader.GotoBOF();
                while (reader.Read())
                {
                    if (reader.RecordNumber == licenceRecord.LogicalRecord)
                    {
                        int cCounter = 0;
                        if (!reader.IsDBNull(COLUMN_COUNTER))
                        {
                            cCounter = reader.GetInt32(COLUMN_COUNTER);
                        }
                        int cDirty = 0;
                        if (!reader.IsDBNull(COLUMN_DIRTY))
                        {
                            cDirty = reader.GetInt32(COLUMN_DIRTY);
                        }
                        int cDirtyLink = 0;
                        if (!reader.IsDBNull(COLUMN_DIRTYLINK))
                        {
                            cDirtyLink = reader.GetInt32(COLUMN_DIRTYLINK);
                        }

                        // Example: target record 4 has counter 2 and dirty 0, source record 260
                        // has counter 5 and dirty 3, so record 4 gets counter 5 and dirty 3; if
                        // record 4 already had counter 5, nothing changes.
                        if (cCounter < licenceRecord.Counter)
                        {
                            int newCounter = licenceRecord.Counter;
                            int newDirty = cDirty;
                            int newDirtyLink = cDirtyLink;
                            if (cDirty == 0 && licenceRecord.Dirty > 0)
                            {
                                newDirty = licenceRecord.Dirty;
                            }
                            if (cDirtyLink == 0 && licenceRecord.DirtyLink > 0)
                            {
                                newDirtyLink = licenceRecord.DirtyLink;
                            }

                            if (!IsTestMode)
                            {
                                reader.SetInt32(COLUMN_COUNTER, newCounter);
                                reader.SetInt32(COLUMN_DIRTY, newDirty);
                                reader.SetInt32(COLUMN_DIRTYLINK, newDirtyLink);
                                // WriteRecord stores the three values set on the current row.
                                reader.WriteRecord();
                                Logging.Write(string.Format("updated record '{0}': set counter from '{1}' to '{2}', dirty from '{3}' to '{4}', dirtylink from '{5}' to '{6}'", reader.RecordNumber, cCounter, newCounter, cDirty, newDirty, cDirtyLink, newDirtyLink), LoggingSeverity.Information);
                            }
                            else
                            {
                                Logging.Write(string.Format("record '{0}'  will be updated: set counter from '{1}' to '{2}', dirty from '{3}' to '{4}', dirtylink from '{5}' to '{6}'", reader.RecordNumber, cCounter, newCounter, cDirty, newDirty, cDirtyLink, newDirtyLink), LoggingSeverity.Information);
                            }
                        }
                        else
                        {
                            Logging.Write(string.Format("record '{0}'  will not be updated: counter '{1}' is greater than '{2}'", reader.RecordNumber, cCounter, licenceRecord.Counter), LoggingSeverity.Information);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Holds the values of one _STATION row as Repair reads them; fields stay 0 where the column is
    /// null.
    /// </summary>
    internal sealed class LicenceRecord
    {
        public int Record { get; set; }
        public int Counter { get; set; }
        public int Licence { get; set; }
        public int Dirty { get; set; }
        public int DirtyLink { get; set; }

        public string Station
        {
            get
            {
                // Record is formatted as hex with at least two digits and Right(2) is applied; for
                // 260 the hex text is 104, and keeping its last two characters gives 04.
                return Record.ToString("X2").Right(2);
            }
        }
        public int LogicalRecord
        {
            get
            {
                // Parses Station back as a hex number, so record 260 maps to logical record 4; the
                // result always lies between 0 and 255.
                return int.Parse(this.Station, System.Globalization.NumberStyles.HexNumber);
            }
        }
    }
}
