/*
 * Claims a workstation licence by holding a record lock on one row of the _STATION table, and uses
 * that locked row as the station's counter store for new object IDs. The constructor calls
 * AllocateLicence, which opens a reader over _STATION, locks a suitable existing row through
 * AdsLockStationRecord or appends one through AdsAppendStationRecord, and then clears leftover
 * rows tagged with that station through RemoveDirtyEntries. The reader field and its locked
 * current record are shared state: AdsGetNextUOID, AdsDecrementDirtyEntries and
 * AdsAdjustDirtyLinks all require it, and each one writes the row and locks it again.
 * AdsRemoveDirtyLinks gives up the station, clears link columns left behind by stations whose rows
 * nobody holds, and then allocates again. GetAllocatedLicences counts the rows that other
 * connections hold locked, and Disconnect or Dispose close the reader, after which IsAllocated
 * reports false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Advantage.Data.Provider;
using DevExpress.Xpo.Helpers;
using sytevel.Common.Core;
using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Xpo.DB;
using sytevel.Common.Data;
using sytevel.Common.Extensions;
using sytevel.Service.Core.Xpo.Ads;
using CloudService = sytevel.Service.Core.CloudService;

namespace sytevel.Core.bl.XPO.TZalravia.Database
{
   public class AdsLicenceTable : IAdsLicenceTable, IDisposable
   {
      /// <summary>
      /// Columns of _STATION are read by position: a running counter used as the UOID suffix, the
      /// licence type (0 marks an unused row), a count of dirty entries and a count of dirty links.
      /// </summary>
      private const int COLUMN_COUNTER = 0;
      private const int COLUMN_LICENCE = 1;
      private const int COLUMN_DIRTY = 2;
      private const int COLUMN_DIRTYLINK = 3;

      /// <summary>
      /// Reader over _STATION whose current record is this station's locked row. It is null before
      /// AllocateLicence and after Disconnect. Every station method checks that this reader still
      /// holds its lock before it touches the row.
      /// </summary>
      private AdsExtendedReader reader;

      /// <summary>
      /// The locked row's record number as two hex digits, for example record 10 gives "0A". It is
      /// compared with the STATION_ column in data tables and forms the middle part of each UOID.
      /// </summary>
      private string adsLicenceRecord;

      private bool isDisposed;

      /// <summary>
      /// Probes each _STATION row on its own connection. A row that is already reported locked
      /// counts as allocated. Otherwise the method tries to lock it: a successful lock means the
      /// row is free and is released straight away, an AdsException numbered 5035 counts the row as
      /// allocated, and any other AdsException propagates. For example, with four rows of which two
      /// are held elsewhere, the result is 2.
      /// </summary>
      public static int GetAllocatedLicences(IAccountInfo accountInfo)
      {
         int allocated = 0;
         using (var simpleDataLayer = TZalraviaConnectionHelper.GetTZalraviaSimpleDataLayer(accountInfo, "EAAAAO7_J28-eVi_MjN37BGlZdPVLjDK9gZ9HOrK6jhHWGDa0", DevExpress.Xpo.DB.AutoCreateOption.SchemaAlreadyExists))
         using (var connection = new AdsConnection(simpleDataLayer.ConnectionString.ToUnsecureString()))
         {
            connection.Open();
            var reader = new AdsCommand("SELECT * FROM _STATION;", connection).ExecuteExtendedReader();
            reader.GotoBOF();
            while (reader.Read())
            {
               if (!reader.IsRecordLocked())
               {
                  try
                  {
                     reader.LockRecord();
                     // The probe has taken the lock itself, so it releases it at once and leaves
                     // no claim behind.
                     if (reader.IsRecordLocked())
                     {
                        reader.UnlockRecord();
                     }
                  }
                  catch (AdsException e)
                  {
                     if (e.Number != 5035)
                     {
                        throw;
                     }
                     allocated++;
                  }
               }
               else
               {
                  allocated++;
               }
            }
         }
         return allocated;
      }


      /// <summary>
      /// A null data layer raises ArgumentException. Because the constructor allocates at once,
      /// creating an instance either claims a station or throws.
      /// </summary>
      public AdsLicenceTable(TZalraviaDataLayer dataLayer)
      {
         if (dataLayer == null)
            throw new ArgumentException($"Es wurde kein Datenbanklayer angegeben.");

         DataLayer = dataLayer;

         AllocateLicence();
      }


      public TZalraviaDataLayer DataLayer
      {
         get;
         private set;
      }

      /// <summary>
      /// Number of _STATION rows that AllocateLicence scanned or appended. On the admin path it is
      /// compared with the licensed count to build AdsStationInfo.
      /// </summary>
      public int User
      { get; private set; }

      public string AdsStationNo
      {
         get
         {
            return this.adsLicenceRecord;
         }
      }

      /// <summary>
      /// Set only when an admin station record is used; otherwise it keeps its previous value.
      /// </summary>
      public string AdsStationInfo
      { get; private set; }

      public bool IsAdminUser
      { get; private set; }


      /// <summary>
      /// Registration number as at least four hex digits, for example "1234" gives 0x04D2, which
      /// yields "04D2", while 70000 yields the five digits "11170". It is assigned only when the
      /// registration passes IsValidRegistrationNo, so before that it stays null. It forms the
      /// prefix of every UOID.
      /// </summary>
      public string SiteCode
      { get; private set; }


      /// <summary>
      /// Does nothing while the reader still holds a lock, so repeated calls keep the current
      /// station. Otherwise it validates the registration, works out the licensed station count,
      /// locks or appends a _STATION row, records its number and clears the station's dirty
      /// entries.
      /// </summary>
      public void AllocateLicence()
      {
         if (this.reader == null || !this.reader.IsRecordLocked())
         {
            // An empty or null registration throws before any database work starts.
            ExceptionFactory.ThrowIf(string.IsNullOrEmpty(DataLayer.Registration), $"Die Registriernummer '{DataLayer.Registration}' ist ungültig.");

            if (DataLayer.Registration.IsValidRegistrationNo(true))
            {
               var nRegistration = Convert.ToInt32(this.DataLayer.Registration);
               this.SiteCode = nRegistration.ToString("X4");
            }

            // A ConcurrentUsers value of zero or less is treated as one station, for example 0
            // gives 1 and 5 gives 5. Counts above 255 are rejected, which matches the two hex
            // digits that the station number is cut to.
            var numberOfStations = 0;
            if (DataLayer.AccountInfo.LicenceInfo.ConcurrentUsers <= 0)
            {
               numberOfStations = 1;
            }
            else
            {
               numberOfStations = DataLayer.AccountInfo.LicenceInfo.ConcurrentUsers;
            }
            var licenceType = LicenceType.Concurrent;

            if (numberOfStations > 255)
            {
               throw new InvalidOperationException($"Die maximale Anzahl der Arbeitsplätze beträgt 255.");
            }

            // The new reader is kept in the field and not disposed here, because its locked record
            // is the claim on the licence for as long as this object holds it.
            var connection = this.DataLayer.Connection as AdsConnection;
            var command = new AdsCommand("SELECT * FROM _STATION;", connection);
            this.reader = command.ExecuteExtendedReader();


            var useAdminStationRecord = false;
            // The admin station record is used only in the Development environment and only for a
            // cloud-service admin user. Such a user gets a row beyond the licensed slots rather
            // than taking one of them.
            if (CloudService.CurrentEnvironment.EnvironmentType == EnvironmentType.Development && CloudService.CurrentUserInfo.Current.IsCloudServiceAdminUser())
            {
               useAdminStationRecord = true;
            }


            var actualNumberOfStations = 0;
            var currentRecordNumber = 0;

            // Returns 0 when no row could be locked. The out value is the number of rows read
            // before the scan stopped, which is at most 256.
            currentRecordNumber = this.AdsLockStationRecord(this.reader, numberOfStations, licenceType, useAdminStationRecord, out actualNumberOfStations);

            if (currentRecordNumber == 0)
            {
               // If the scan already reached 255 rows, no further row may be appended.
               if (actualNumberOfStations >= 255)
               {
                  throw new InvalidOperationException($"Es dürfen maximal {255} Benutzer angemeldet sein.");

               }

               // Pads the table with unlocked rows up to the licensed count and then appends a
               // locked row, so the admin row lands after every licensed slot. For example, with 3
               // licensed and 1 existing row, rows 2 and 3 are appended unlocked and row 4 is
               // appended locked. User is then 3, because the last append is not counted.
               if (useAdminStationRecord)
               {
                  for (; actualNumberOfStations < numberOfStations; actualNumberOfStations++)
                  {
                     currentRecordNumber = this.AdsAppendStationRecord(this.reader, licenceType, false);
                  }
                  currentRecordNumber = this.AdsAppendStationRecord(this.reader, licenceType, true);
               }
               else
               {
                  // Every licensed slot was scanned and none could be locked. Development gets an
                  // extra appended row, while any other environment throws.
                  if (actualNumberOfStations >= numberOfStations)
                  {
                     if (CloudService.CurrentEnvironment.EnvironmentType == EnvironmentType.Development)
                     {
                        currentRecordNumber = this.AdsAppendStationRecord(this.reader, licenceType, true);
                        actualNumberOfStations++;
                     }
                     else
                     {
                        throw new Exception($"Es dürfen maximal {numberOfStations} Benutzer angemeldet sein.");
                     }
                  }
                  else
                  {
                     currentRecordNumber = this.AdsAppendStationRecord(this.reader, licenceType, true);
                     actualNumberOfStations++;
                  }
               }
            }

            this.User = actualNumberOfStations;
            // Formats the record number as at least two hex digits, for example 10 gives "0A" and
            // 26 gives "1A", and Right(2) then cuts the result to two characters.
            this.adsLicenceRecord = currentRecordNumber.ToString("X2").Right(2);

            if (useAdminStationRecord)
            {
               this.IsAdminUser = true;
               // For example, with 3 licensed stations and the admin row found as the 5th row
               // scanned, the text shows 2.
               this.AdsStationInfo = $"Admin Benutzer ({this.User - numberOfStations})";
            }

            // Must run after the lock is in place, because RemoveDirtyEntries throws when no
            // locked station row exists.
            this.RemoveDirtyEntries();
         }
      }

      /// <summary>
      /// If the locked row's dirty count is positive, this deletes the rows whose STATION_ column
      /// equals this station from every table that GetTableNames("UOID") returns, all in one unit
      /// of work. It then resets the count to 0. The count is raised by AdsGetNextUOID(true) and
      /// lowered by AdsDecrementDirtyEntries, so a positive value found at allocation was left
      /// behind by an earlier use of the same row.
      /// </summary>
      private void RemoveDirtyEntries()
      {
         if (this.reader == null || this.adsLicenceRecord == string.Empty || !this.reader.IsRecordLocked())
         {
            throw new Exception($"There is no current Station Record.");
         }

         var dirty = 0;
         // A null dirty column is treated as 0, which skips the delete.
         if (!this.reader.IsDBNull(COLUMN_DIRTY))
         {
            dirty = this.reader.GetInt32(COLUMN_DIRTY);
         }

         if (dirty > 0)
         {
            var tableNames = this.DataLayer.GetTableNames("UOID");
            using (var unitOfWork = new DevExpress.Xpo.UnitOfWork(this.DataLayer))
            {
               foreach (var tableName in tableNames)
               {
                  var sql = $"DELETE FROM [{tableName}] WHERE STATION_ = '{this.adsLicenceRecord}';";
                  var deleted = unitOfWork.ExecuteNonQuery(sql);
                  if (deleted > 0)
                  {
                     Logging.Write($"AdsLicenceTable - removed '{deleted}' dirty entries from '{tableName}' for station '{this.adsLicenceRecord}'.", LoggingSeverity.Debug);
                  }
               }
            }
         }

         // After writing, the method requests the lock again and checks it. Losing the lock here
         // is an error, because that lock is the licence.
         this.reader.SetInt32(COLUMN_DIRTY, 0);
         this.reader.WriteRecord();
         this.reader.LockRecord();
         if (!this.reader.IsRecordLocked())
         {
            throw new InvalidOperationException($"The Station Record could not be locked.");
         }
      }

      /// <summary>
      /// Class logger used for the Debug and Trace messages in AdsRemoveDirtyLinks.
      /// </summary>
      private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

      /// <summary>
      /// Releases this station and collects every _STATION row that can be locked, so nobody holds
      /// it, and whose dirty-link column is positive. For each table with link fields, it sets to
      /// null the link columns whose station value belongs to one of those rows, and it records
      /// each change in a file log. It then zeroes those rows' dirty-link counters and calls
      /// AllocateLicence again, which may lock a different row than before and so change
      /// AdsStationNo and the UOID prefix.
      /// </summary>
      public void AdsRemoveDirtyLinks()
      {
         logger.Debug("AdsRemoveDirtyLinks ...");
         // This station disconnects first so that its own row is no longer held by this object and
         // can be checked like any other.
         if (this.IsAllocated())
         {
            this.Disconnect();
         }

         var connection = this.DataLayer.Connection as AdsConnection;
         using (var command = new AdsCommand("SELECT * FROM _STATION;", connection))
         {
            using (var reader = command.ExecuteExtendedReader())
            {
               // Record numbers of rows with unresolved dirty links. A row that is locked
               // elsewhere belongs to a running station and is skipped.
               var list = new List<int>();

               reader.GotoBOF();
               while (reader.Read())
               {
                  if (!reader.IsRecordLocked())
                  {
                     try
                     {
                        reader.LockRecord();
                        if (reader.IsRecordLocked())
                        {
                           var containsRecordNo = reader.RecordNumber;
                           var stationNo = 0;
                           // Column 3 is the dirty-link counter, the same column as
                           // COLUMN_DIRTYLINK.
                           if (!reader.IsDBNull(3))
                           {
                              stationNo = reader.GetInt32(3);
                           }
                           if (stationNo > 0)
                           {
                              list.Add(containsRecordNo);
                           }
                           reader.UnlockRecord();
                        }                        
                     }
                     catch (AdsException e)
                     {
                        if (e.Number != 5035)
                        {
                           throw;
                        }
                     }
                  }
               }

               if (list.Count > 0) //Im _STATION gibt es dirtylinks !
               {
                  logger.Debug("found DirtyLinks.");

                  // Builds a colon-separated list of two-digit hex station numbers, for example
                  // records 5 and 26 give ":05:1A". Station values found in the tables are later
                  // matched against this list by substring.
                  string dirtyStations = string.Empty;
                  foreach (var positiveStationNo in list)
                  {
                     dirtyStations += $":{positiveStationNo:X2}";
                  }

                  var fileLogging = new FileLogging(DataLayer.GetLogFileName("IL"));

                  fileLogging.Write($"Remove Incomplete Links from Database Tables", LoggingSeverity.Debug);
                  fileLogging.Write($"Dirty Stations: {dirtyStations}", LoggingSeverity.Debug);
                  fileLogging.Write($"Begin:", LoggingSeverity.Debug);
                  fileLogging.Write($"", LoggingSeverity.Debug);

                  // tableInfos supplies each table's full column list, and linkFields names the
                  // link columns per table, with UOID excluded below. A table that is missing from
                  // tableInfos throws, and the catch at the end wraps that error with the table
                  // name.
                  var tableInfos = this.DataLayer.GetTableInfos();
                  var linkFields = this.DataLayer.GetLinkFieldInfos();
                  foreach (var tableName in linkFields.Keys)
                  {
                     try
                     {
                        fileLogging.Write($"{tableName} OPEN", LoggingSeverity.Debug);

                        List<string> columns = tableInfos[tableName].ColumnNames;
                        List<string> linkFieldColumns = linkFields[tableName].ColumnNames.Where(column => !column.Equals("UOID", StringComparison.OrdinalIgnoreCase)).ToList();
                        if (linkFieldColumns.Count() > 0)
                        {
                           // Each link field X must have both an X column and an X_ station
                           // column, or the method throws. For link fields A and B the query is
                           // SELECT * FROM [T] WHERE "A_" IS NOT NULL OR "B_" IS NOT NULL;
                           string sql = $"SELECT * FROM [{tableName}] WHERE ";
                           string whereClause = string.Empty;
                           foreach (var linkField in linkFieldColumns)
                           {
                              string stationField = $"{linkField}_";
                              if (columns.Where(column => column.Equals(linkField, StringComparison.OrdinalIgnoreCase)).Count() == 0)
                              {
                                 throw new InvalidOperationException($"Die Tabelle '{tableName}' hat kein Feld '{linkField}'.");
                              }
                              if (columns.Where(column => column.Equals(stationField, StringComparison.OrdinalIgnoreCase)).Count() == 0)
                              {
                                 throw new InvalidOperationException($"Die Tabelle '{tableName}' hat kein Feld '{stationField}'.");
                              }
                              if (!string.IsNullOrEmpty(whereClause))
                              {
                                 whereClause += $" OR ";
                              }
                              whereClause += $"\"{stationField}\" IS NOT NULL";
                           }
                           sql += $"{whereClause};";

                           using (var tableCommand = new AdsCommand(sql, connection))
                           {
                              using (var tableReader = tableCommand.ExecuteExtendedReader())
                              {
                                 var columnInfos = AdsDataLayerExtensions.GetColumnInfos(tableReader);
                                 tableReader.GotoBOF();
                                 while (tableReader.Read())
                                 {
                                    // The row's UOID is read only for logging and stays empty when
                                    // the column is absent or null.
                                    string oid = string.Empty;
                                    if (columnInfos.ContainsKey("UOID") && !tableReader.IsDBNull(columnInfos["UOID"].Index))
                                    {
                                       oid = tableReader.GetString(columnInfos["UOID"].Index);
                                    }
                                    //now Remove the Rubbish

                                    foreach (var linkField in linkFieldColumns)
                                    {
                                       // Each link spans three columns: _X is logged as the
                                       // destination class ID, X as the destination UOID, and X_
                                       // holds the station that set the link.
                                       string destinationClassIDField = $"_{linkField}";
                                       string stationField = $"{linkField}_";

                                       logger.Trace("check LinkField: '{0}'", linkField);
                                       string recordText = string.Empty;

                                       if (!tableReader.IsDBNull(columnInfos[stationField].Index))
                                       {

                                          var stationValue = tableReader.GetString(columnInfos[stationField].Index);

                                          Logging.Write($"found LinkField: '{linkField}', Stationvalue: '{stationValue}'", LoggingSeverity.Debug);

                                          // When the station value names a dirty station, all
                                          // three link columns are set to null. A lock conflict
                                          // with error 5035 is logged as LOCK and the row is left
                                          // as it is, while any other AdsException propagates.
                                          if (!string.IsNullOrEmpty(stationValue) && dirtyStations.Contains(stationValue, StringComparison.OrdinalIgnoreCase))
                                          {
                                             string indicatedClassID = string.Empty;
                                             if (!tableReader.IsDBNull(columnInfos[destinationClassIDField].Index))
                                             {
                                                indicatedClassID = tableReader.GetString(columnInfos[destinationClassIDField].Index);
                                             }

                                             string actualClassID = string.Empty;
                                             if (!tableReader.IsDBNull(columnInfos[linkField].Index))
                                             {
                                                actualClassID = tableReader.GetString(columnInfos[linkField].Index);
                                             }

                                             recordText += $"station: '{stationValue}', recordNumber: {tableReader.RecordNumber}, uoid: '{oid}', linkField: '{destinationClassIDField}', destinationClassID: '{indicatedClassID}', destinationUOID: '{actualClassID}'";

                                             // The lock taken here is kept across all link fields
                                             // of the row and released only after the single
                                             // WriteRecord below, so several cleared links on one
                                             // row are written together.
                                             try
                                             {
                                                if (!tableReader.IsRecordLocked())
                                                {
                                                   tableReader.LockRecord();
                                                }
                                                if (tableReader.IsRecordLocked())
                                                {
                                                   tableReader.SetValue(columnInfos[destinationClassIDField].Index, DBNull.Value);
                                                   tableReader.SetValue(columnInfos[linkField].Index, DBNull.Value);
                                                   tableReader.SetValue(columnInfos[stationField].Index, DBNull.Value);
                                                   recordText += $",result: OK";

                                                   logger.Trace("update object: '{0}', LinkField: '{1}'", oid, linkField);
                                                }
                                             }
                                             catch (AdsException e)
                                             {
                                                if (e.Number == 5035)
                                                {
                                                   recordText += $",result: LOCK";
                                                }
                                                else
                                                {
                                                   throw;
                                                }
                                             }

                                             fileLogging.Write($"table: '{tableName}', {recordText}",
                                                LoggingSeverity.Debug);
                                          }
                                          else if (stationValue == string.Empty)
                                          {
                                             //Wenn das Stationsfeld leer ist, muss auch das LinkField leer sein. - Das ist der 2. Teil der ERMC_KEY_UNIQUE_CONST - Bedingung
                                             var linkFieldValue = tableReader.GetString(columnInfos[linkField].Index);
                                             if (string.IsNullOrEmpty(linkFieldValue) && linkFieldValue == string.Empty)
                                             {
                                                if (!tableReader.IsRecordLocked())
                                                {
                                                   tableReader.LockRecord();
                                                }
                                                if (tableReader.IsRecordLocked())
                                                {
                                                   tableReader.SetValue(columnInfos[destinationClassIDField].Index, DBNull.Value);
                                                   tableReader.SetValue(columnInfos[linkField].Index, DBNull.Value);
                                                   tableReader.SetValue(columnInfos[stationField].Index, DBNull.Value);
                                                   recordText += $",result: OK";

                                                   logger.Trace("update object: '{0}', LinkField: '{1}'", oid, linkField);
                                                }
                                             }
                                          }
                                       }
                                    }
                                    // Writes the row once per record, and only if one of the link
                                    // fields locked it.
                                    if (tableReader.IsRecordLocked())
                                    {
                                       tableReader.WriteRecord();
                                       tableReader.UnlockRecord();
                                    }
                                 }
                              }
                           }
                        }
                     }
                     catch (Exception e)
                     {
                        // Any failure stops the whole run with the table name attached. Later
                        // tables, the counter reset and the final AllocateLicence are then
                        // skipped, which leaves this instance without a station.
                        throw new InvalidOperationException($"Fehler beim löschen unklarer Verknüpfungen. Betroffene Tabelle: '{tableName}'.", e);
                     }
                  }
                  // Second pass over the same _STATION reader. Each dirty station's dirty-link
                  // counter is set to 0 under a short lock, and a row that is locked elsewhere
                  // with error 5035 is left as it is.
                  reader.GotoBOF();
                  while (reader.Read())
                  {
                     var containsRecordNo = reader.RecordNumber;
                     var stationNo = $"{containsRecordNo:X2}";
                     if (!string.IsNullOrEmpty(stationNo) && dirtyStations.Contains(stationNo, StringComparison.OrdinalIgnoreCase))
                     {
                        if (!reader.IsRecordLocked())
                        {
                           try
                           {
                              reader.LockRecord();
                              if (reader.IsRecordLocked())
                              {
                                 reader.SetInt32(COLUMN_DIRTYLINK, 0);
                                 reader.WriteRecord();
                                 reader.UnlockRecord();
                              }
                           }
                           catch (AdsException e)
                           {
                              if (e.Number != 5035)
                              {
                                 throw;
                              }
                           }
                        }
                     }
                  }
                  fileLogging.Write($"", LoggingSeverity.Debug);
                  fileLogging.Write($"Finished.", LoggingSeverity.Debug);
                  logger.Debug("removed DirtyLinks.");
               }
               else
               {
                  logger.Debug("found no DirtyLinks.");
               }
            }
         }
         // Claims a station again, since the method gave up its own station at the start.
         this.AllocateLicence();
         logger.Debug("AdsRemoveDirtyLinks finished successfully.");
      }

      /// <summary>
      /// Raises the stored counter by one and returns SiteCode, then the station, then the new
      /// counter as at least six hex digits. For example, SiteCode "04D2", station "0A" and a
      /// stored counter of 25 give "04D20A00001A". Newly appended rows start at 0, so their first
      /// UOID ends in "000001".
      /// </summary>
      public string AdsGetNextUOID(bool incrementDirtyEntries = false)
      {
         string uoid = string.Empty;
         if (this.reader == null || this.adsLicenceRecord == string.Empty || !this.reader.IsRecordLocked())
         {
            throw new InvalidOperationException($"There is no current Station Record.");
         }
         int counter = this.reader.GetInt32(COLUMN_COUNTER);
         this.reader.SetInt32(COLUMN_COUNTER, ++counter);

         // With the flag set, the dirty count is raised as well. If AdsDecrementDirtyEntries is
         // not called before the next allocation of this row, RemoveDirtyEntries deletes the rows
         // tagged with this station.
         if (incrementDirtyEntries)
         {
            int dirty = this.reader.GetInt32(COLUMN_DIRTY);
            this.reader.SetInt32(COLUMN_DIRTY, ++dirty);
            Logging.Write($"AdsLicenceTable - increment Dirty to '{dirty}'", LoggingSeverity.Debug);
         }

         this.reader.WriteRecord();
         this.reader.LockRecord();
         if (!this.reader.IsRecordLocked())
         {
            throw new InvalidOperationException($"The Station Record could not be locked.");
         }

         uoid = this.SiteCode + this.adsLicenceRecord + counter.ToString("X6");
         Logging.Write($"AdsLicenceTable - next uoid: '{uoid}'.", LoggingSeverity.Debug);
         return uoid;
      }

      /// <summary>
      /// Lowers the dirty count by one but never below 0, and a null column counts as 0. The row is
      /// written and locked again even when the count does not change.
      /// </summary>
      public void AdsDecrementDirtyEntries()
      {
         if (this.reader == null || this.adsLicenceRecord == string.Empty || !this.reader.IsRecordLocked())
         {
            throw new InvalidOperationException($"There is no current Station Record.");
         }

         int dirty = 0;
         if (!this.reader.IsDBNull(COLUMN_DIRTY))
         {
            dirty = this.reader.GetInt32(COLUMN_DIRTY);
         }

         if (dirty > 0)
         {
            this.reader.SetInt32(COLUMN_DIRTY, --dirty);
         }
         Logging.Write($"AdsLicenceTable - decrement Dirty to '{dirty}'", LoggingSeverity.Debug);

         this.reader.WriteRecord();
         this.reader.LockRecord();
         if (!this.reader.IsRecordLocked())
         {
            throw new InvalidOperationException($"The Station Record could not be locked.");
         }
      }

      /// <summary>
      /// Adds value to the dirty-link counter, where null counts as 0. A value of 0 returns without
      /// writing. A decrease that would go below zero is ignored entirely: a stored 2 with value -3
      /// stays 2, while value -2 gives 0.
      /// </summary>
      public void AdsAdjustDirtyLinks(int value)
      {
         if (this.reader == null || this.adsLicenceRecord == string.Empty || !this.reader.IsRecordLocked())
         {
            throw new InvalidOperationException($"There is no current Station Record.");
         }

         if (value == 0)
         {
            return;
         }

         int dirty = 0;
         if (!this.reader.IsDBNull(COLUMN_DIRTYLINK))
         {
            dirty = this.reader.GetInt32(COLUMN_DIRTYLINK);
         }

         if (value < 0 && dirty < value * -1)
         {
            return;
         }

         dirty += value;

         Logging.Write($"AdsLicenceTable - adjust DirtyLinks by '{value}' to '{dirty}'", LoggingSeverity.Debug);
         this.reader.SetInt32(COLUMN_DIRTYLINK, dirty);
         this.reader.WriteRecord();
         this.reader.LockRecord();
         if (!this.reader.IsRecordLocked())
         {
            throw new InvalidOperationException($"The Station Record could not be locked.");
         }
      }

      /// <summary>
      /// True only while a reader exists and still reports its current record as locked.
      /// </summary>
      public bool IsAllocated()
      {
         if (this.reader != null && this.reader.IsRecordLocked())
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Closes and clears the reader, which ends this object's hold on its station row. The method
      /// does nothing when the reader is null or already closed.
      /// </summary>
      public void Disconnect()
      {
         if (this.reader != null && !this.reader.IsClosed)
         {
            this.reader.Close();
            this.reader = null;
         }
      }

      /// <summary>
      /// Scans from the first row and counts every row read. It considers only rows whose licence
      /// column equals the requested type or 0, and it stops at the first row it manages to lock. A
      /// non-admin station takes rows within the first maxWorkStations, or rows beyond that in
      /// Development. An admin station takes only rows beyond maxWorkStations or the 255th row. A
      /// locked row of type 0 is stamped with the licence type. The method returns the record
      /// number, or 0 when no row was locked.
      /// </summary>
      private int AdsLockStationRecord(AdsExtendedReader reader, int maxWorkStations, LicenceType licenceType, bool useAdminStationRecord, out int numberOfStations)
      {
         var currentRecordNumber = 0;
         numberOfStations = 0;

         reader.GotoBOF();
         // The scan reads at most 256 rows, so the out count never exceeds 256.
         while (reader.Read() && numberOfStations <= 255)
         {
            numberOfStations++;

            int actualLicenceType = reader.GetInt32(COLUMN_LICENCE);
            if (actualLicenceType == Convert.ToInt32(licenceType) || actualLicenceType == 0)
            {
               if (useAdminStationRecord)
               {
                  // For example, with 3 licensed stations an admin can take row 4 onward but never
                  // rows 1 to 3.
                  if (numberOfStations > maxWorkStations || numberOfStations == 255)
                  {
                     if (!reader.IsRecordLocked())
                     {
                        try
                        {
                           reader.LockRecord();
                           if (reader.IsRecordLocked())
                           {
                              currentRecordNumber = reader.RecordNumber;
                              if (actualLicenceType == 0)
                              {
                                 reader.SetInt32(COLUMN_LICENCE, Convert.ToInt32(licenceType));
                                 reader.WriteRecord();
                                 Logging.Write($"AdsLicenceTable - updated free station record '{currentRecordNumber}' to licencetype '{licenceType}'.", LoggingSeverity.Trace);
                              }
                              Logging.Write($"AdsLicenceTable - locked admin station record '{currentRecordNumber}'.", LoggingSeverity.Trace);

                              break;
                           }
                        }
                        catch (AdsException e)
                        {
                           if (e.Number != 5035)
                           {
                              throw;
                           }
                        }
                     }
                  }
               }
               else
               {
                  // For example, with 3 licensed stations where rows 1 to 3 are held elsewhere and
                  // row 4 is free, the scan outside Development locks nothing and returns 0 with a
                  // count of 4, and the caller then throws.
                  if (numberOfStations <= maxWorkStations)
                  {
                     if (!reader.IsRecordLocked())
                     {
                        try
                        {
                           reader.LockRecord();
                           if (reader.IsRecordLocked())
                           {
                              currentRecordNumber = reader.RecordNumber;
                              if (actualLicenceType == 0)
                              {
                                 reader.SetInt32(COLUMN_LICENCE, Convert.ToInt32(licenceType));
                                 reader.WriteRecord();
                                 Logging.Write($"AdsLicenceTable - updated free station record '{currentRecordNumber}' to licencetype '{licenceType}'.", LoggingSeverity.Trace);                                 
                              }
                              Logging.Write($"AdsLicenceTable - locked station record '{currentRecordNumber}'.", LoggingSeverity.Trace);                              

                              break;
                           }
                        }
                        catch (AdsException e)
                        {
                           if (e.Number != 5035)
                           {
                              throw;
                           }
                        }
                     }
                  }
                  else
                  {
                     if (numberOfStations > maxWorkStations && CloudService.CurrentEnvironment.EnvironmentType == EnvironmentType.Development)
                     {
                        if (!reader.IsRecordLocked())
                        {
                           try
                           {
                              reader.LockRecord();
                              if (reader.IsRecordLocked())
                              {
                                 currentRecordNumber = reader.RecordNumber;
                                 if (actualLicenceType == 0)
                                 {
                                    reader.SetInt32(COLUMN_LICENCE, Convert.ToInt32(licenceType));
                                    reader.WriteRecord();
                                    Logging.Write($"AdsLicenceTable - updated free station record '{currentRecordNumber}' to licencetype '{licenceType}'.", LoggingSeverity.Trace);
                                 }
                                 Logging.Write($"AdsLicenceTable - locked station record '{currentRecordNumber}'.", LoggingSeverity.Trace);
                                 break;
                              }
                           }
                           catch (AdsException e)
                           {
                              if (e.Number != 5035)
                              {
                                 throw;
                              }
                           }
                        }
                     }
                  }
               }
            }
         }
         return currentRecordNumber;
      }

      /// <summary>
      /// Appends a row with counter 0 and the given licence type, writes it, and locks it only when
      /// asked. The record number is read before the write. The lock result is not checked here,
      /// but RemoveDirtyEntries throws afterwards if the new row is not locked.
      /// </summary>
      private int AdsAppendStationRecord(AdsExtendedReader reader, LicenceType licenceType, bool lockRecord)
      {
         var currentRecordNumber = 0;

         reader.AppendRecord();
         reader.SetInt32(COLUMN_COUNTER, 0);
         reader.SetInt32(COLUMN_LICENCE, Convert.ToInt32(licenceType));
         currentRecordNumber = reader.RecordNumber;
         reader.WriteRecord();
         Logging.Write($"AdsLicenceTable - added new station record '{currentRecordNumber}'.", LoggingSeverity.Debug);

         if (lockRecord)
         {
            reader.LockRecord();
            Logging.Write($"AdsLicenceTable - locked new station record '{currentRecordNumber}'.", LoggingSeverity.Debug);
         }

         return currentRecordNumber;
      }

      /// <summary>
      /// The isDisposed flag makes repeat calls do nothing. Disposing only disconnects, which
      /// closes the reader.
      /// </summary>
      public void Dispose()
      {
         if (!this.isDisposed)
         {
            Logging.Write($"disposing AdsLicenceTable", LoggingSeverity.Trace);
            this.Disconnect();
            isDisposed = true;
         }
      }
   }
}
