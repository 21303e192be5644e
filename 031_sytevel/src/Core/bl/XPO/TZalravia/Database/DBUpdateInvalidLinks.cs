using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

using sytevel.Common.Core;
using sytevel.Common.Core.Progress;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xml;
using sytevel.Common.Core.RemoteDesktopServices;


using sytevel.Service.Core.Xpo.Extensions;

using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Core.bl.XPO.TZalravia.OF;
using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Core.bl.XPO.TZalravia.PF;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;


namespace sytevel.Core.bl.XPO.TZalravia.Database
{
    /// <summary>
    /// Exposes its state through the IProgress members below, which a caller can poll while
    /// ExecuteAsync runs the work on a thread-pool thread via Task.Run. No database session is kept
    /// between calls, because every step opens and disposes its own UnitOfWork.
    /// </summary>
    public class DBUpdateInvalidLinks : IProgress
    {
        #region const

        /// <summary>
        /// Name of the status file. It is combined with the default data layer's LogDirectory both
        /// when Execute reads the startup flag and when SetExecuteAtStartUp writes it, so the two
        /// address the same file.
        /// </summary>
        private static string UPDATE_INVALID_LINKS_STATUS_XML = "DBUpdateInvalidLinksStatus.xml";

        /// <summary>
        /// Links are stored as a pair of columns: an underscore-prefixed column such as _COMPANY
        /// holding the target's _UOID value, and a column such as COMPANY holding its UOID. The
        /// LEFT OUTER JOIN with b.UOID IS NULL is the dangling-reference test used throughout. Here
        /// it clears both COMPANY columns of INPREF rows with _UOID '631' whose COMPANY matches no
        /// DIMAIN row. Rows whose COMPANY is already NULL also match, since the join finds nothing
        /// for them, so they are included in the affected-row count.
        /// </summary>
        const string UPDATE_INVALID_COMPANYPREFS =
 "UPDATE INPREF SET _COMPANY = NULL, COMPANY = NULL WHERE UOID IN (SELECT a.UOID FROM INPREF a LEFT OUTER JOIN DIMAIN b ON a.COMPANY = b.UOID WHERE b.UOID IS NULL AND a._UOID = '631');";

        /// <summary>
        /// Clears the SUCCESSOR pair of any invoice whose SUCCESSOR is non-empty and names no
        /// INMAIN row. The self-join means only links between invoices are checked, and the
        /// empty-string and NULL guards keep invoices without a successor out of the affected-row
        /// count.
        /// </summary>
        const string UPDATE_INVALID_INVOICE_SUCCESSORS =
 "UPDATE INMAIN SET _SUCCESSOR = NULL, SUCCESSOR = NULL WHERE UOID IN (SELECT a.UOID FROM INMAIN a LEFT OUTER JOIN INMAIN b ON a.SUCCESSOR = b.UOID WHERE a.SUCCESSOR <> '' AND a.SUCCESSOR IS NOT NULL AND b.UOID IS NULL);";
        
        /// <summary>
        /// Mirror of the successor statement for the PREDECCESSOR pair, using the column names as
        /// they are spelled in the table.
        /// </summary>
        const string UPDATE_INVALID_INVOICE_PREDECCESSORS =
 "UPDATE INMAIN SET _PREDECCESSOR = NULL, PREDECCESSOR = NULL WHERE UOID IN (SELECT a.UOID FROM INMAIN a LEFT OUTER JOIN INMAIN b ON a.PREDECCESSOR = b.UOID WHERE a.PREDECCESSOR <> '' AND a.PREDECCESSOR IS NOT NULL AND b.UOID IS NULL);";

        /// <summary>
        /// Returns UOIDs rather than a count: invoices with FLOWSTATE 0 where at least one of
        /// LAYOUTPREFS, COMPANYPREFS or REMITTANCELAYOUTPREFS is empty or NULL.
        /// UpdateInvalidInvoicePreferences handles each returned row through the object layer.
        /// </summary>
        const string SELECT_INVALID_INVOICE_PREFERENCES =
"SELECT UOID FROM INMAIN WHERE FLOWSTATE = 0 AND (LAYOUTPREFS = '' OR LAYOUTPREFS IS NULL OR COMPANYPREFS = '' OR COMPANYPREFS IS NULL OR REMITTANCELAYOUTPREFS = '' OR REMITTANCELAYOUTPREFS IS NULL)";

        /// <summary>
        /// Counts DIMAIN rows whose _UOID begins with '1' and whose non-empty PRICEGROUP names no
        /// RSLISTS row. As an aggregate it returns exactly one row, so the loop that reads COUNTER
        /// runs once.
        /// </summary>
        const string SELECT_INVALID_NONAME_PRICEGROUPS =
 "SELECT COUNT(a.UOID) AS COUNTER FROM DIMAIN a LEFT OUTER JOIN RSLISTS b ON a.PRICEGROUP = b.UOID WHERE b.UOID IS NULL AND LEFT(a._UOID, 1) = '1' AND a.PRICEGROUP <> '' AND a.PRICEGROUP IS NOT NULL;";

        /// <summary>
        /// Format string: {0} receives the class id and {1} the UOID of the replacement group. The
        /// subquery repeats the WHERE clause of the count above, so the update targets the same
        /// rows that were counted unless data changes in between.
        /// </summary>
        const string UPDATE_INVALID_NONAME_PRICEGROUPS =
 "UPDATE DIMAIN SET _PRICEGROUP = '{0}', PRICEGROUP = '{1}' FROM DIMAIN WHERE UOID IN (SELECT a.UOID FROM DIMAIN a LEFT OUTER JOIN RSLISTS b ON a.PRICEGROUP = b.UOID WHERE b.UOID IS NULL AND LEFT(a._UOID, 1) = '1' AND a.PRICEGROUP <> '' AND a.PRICEGROUP IS NOT NULL);";

        /// <summary>
        /// Same count for ICCASES but without the _UOID filter, so every case row with a dangling,
        /// non-empty PRICEGROUP is included.
        /// </summary>
        const string SELECT_INVALID_CASES_PRICEGROUPS =
 "SELECT COUNT(a.UOID) AS COUNTER FROM ICCASES a LEFT OUTER JOIN RSLISTS b ON a.PRICEGROUP = b.UOID WHERE b.UOID IS NULL AND a.PRICEGROUP <> '' AND a.PRICEGROUP IS NOT NULL;";

        /// <summary>
        /// Counterpart update for cases, with the same {0}/{1} placeholders as the DIMAIN version.
        /// </summary>
        const string UPDATE_INVALID_CASES_PRICEGROUPS =
 "UPDATE ICCASES SET _PRICEGROUP = '{0}', PRICEGROUP = '{1}' FROM ICCASES WHERE UOID IN (SELECT a.UOID FROM ICCASES a LEFT OUTER JOIN RSLISTS b ON a.PRICEGROUP = b.UOID WHERE b.UOID IS NULL AND a.PRICEGROUP <> '' AND a.PRICEGROUP IS NOT NULL);";

        /// <summary>
        /// Counts ICITEMS rows whose non-empty COMMISSION names no CSITEMS row.
        /// </summary>
        const string SELECT_INVALID_COMMISSION_ITEMS =
 "SELECT COUNT(a.UOID) AS COUNTER FROM ICITEMS a LEFT OUTER JOIN CSITEMS b ON a.COMMISSION = b.UOID WHERE b.UOID IS NULL AND a.COMMISSION IS NOT NULL AND a.COMMISSION <> '';";

        /// <summary>
        /// Clears the COMMISSION pair instead of redirecting it. The statement has no placeholders,
        /// so passing it through string.Format with no arguments returns it unchanged.
        /// </summary>
        const string UPDATE_INVALID_COMMISSION_ITEMS =
 "UPDATE ICITEMS SET _COMMISSION = NULL, COMMISSION = NULL WHERE UOID IN (SELECT a.UOID FROM ICITEMS a LEFT OUTER JOIN CSITEMS b ON a.COMMISSION = b.UOID WHERE b.UOID IS NULL AND a.COMMISSION IS NOT NULL AND a.COMMISSION <> '');";

        /// <summary>
        /// Counts DIMAIN rows with _UOID '1111' whose non-empty DOCTOR names no DIMAIN row; the
        /// doctor is looked up in the same table through a self-join.
        /// </summary>
        const string SELECT_INVALID_PATIENT_MEDICALDOCTORS =
 "SELECT COUNT(a.UOID) AS COUNTER FROM DIMAIN a LEFT OUTER JOIN DIMAIN b ON a.DOCTOR = b.UOID WHERE b.UOID IS NULL AND a._UOID = '1111' AND a.DOCTOR <> '' AND a.DOCTOR IS NOT NULL";

        /// <summary>
        /// Redirects those DOCTOR links to the class id {0} and UOID {1} of the default doctor. The
        /// COUNTER alias inside the subquery does not affect which rows match.
        /// </summary>
        const string UPDATE_INVALID_PATIENT_MEDICALDOCTORS =
 "UPDATE DIMAIN SET _DOCTOR = '{0}', DOCTOR = '{1}' FROM DIMAIN WHERE UOID IN (SELECT a.UOID AS COUNTER FROM DIMAIN a LEFT OUTER JOIN DIMAIN b ON a.DOCTOR = b.UOID WHERE b.UOID IS NULL AND a._UOID = '1111' AND a.DOCTOR <> '' AND a.DOCTOR IS NOT NULL)";

        /// <summary>
        /// Counts cases whose non-empty MEDICALDOCTOR names no DIMAIN row.
        /// </summary>
        const string SELECT_INVALID_CASES_MEDICALDOCTORS =
 "SELECT COUNT(a.UOID) AS COUNTER FROM ICCASES a LEFT OUTER JOIN DIMAIN b ON a.MEDICALDOCTOR = b.UOID WHERE b.UOID IS NULL AND a.MEDICALDOCTOR <> '' AND a.MEDICALDOCTOR IS NOT NULL;";

        /// <summary>
        /// Redirects the case links to the default doctor, using the same placeholders as the
        /// patient update.
        /// </summary>
        const string UPDATE_INVALID_CASES_MEDICALDOCTORS =
 "UPDATE ICCASES SET _MEDICALDOCTOR = '{0}', MEDICALDOCTOR = '{1}' FROM ICCASES WHERE UOID IN (SELECT a.UOID AS COUNTER FROM ICCASES a LEFT OUTER JOIN DIMAIN b ON a.MEDICALDOCTOR = b.UOID WHERE b.UOID IS NULL AND a.MEDICALDOCTOR <> '' AND a.MEDICALDOCTOR IS NOT NULL);";

        /// <summary>
        /// Counts cases whose MDREPORT is non-NULL and matches no OFMAIN row; unlike most other
        /// counts, it has no empty-string condition.
        /// </summary>
        const string SELECT_INVALID_CASES_MEDICALDOCTOR_REPORTS =
 "SELECT COUNT(*) AS COUNTER FROM ICCASES a LEFT OUTER JOIN OFMAIN b on a.MDREPORT = b.UOID WHERE a.MDREPORT IS NOT NULL AND b.UOID IS NULL;";

        /// <summary>
        /// Clears the MDREPORT pair for the same set of cases; the identifiers are quoted here,
        /// while the other statements use them bare.
        /// </summary>
        const string UPDATE_INVALID_CASES_MEDICALDOCTOR_REPORTS =
 "UPDATE ICCASES SET \"_MDREPORT\" = NULL, \"MDREPORT\" = NULL WHERE UOID IN (SELECT a.UOID FROM ICCASES a LEFT OUTER JOIN OFMAIN b on a.MDREPORT = b.UOID WHERE a.MDREPORT IS NOT NULL AND b.UOID IS NULL);";

        /// <summary>
        /// Returns whole rows rather than a count, for DIMAIN rows whose _UOID begins with '1' and
        /// whose CABINET matches no OFMAIN row. There is no NOT NULL guard, so a row with a NULL
        /// CABINET is returned as well, because the outer join finds nothing for it.
        /// </summary>
        const string SELECT_INVALID_CABINETS =
 "SELECT a._UOID, a.UOID, a.UOID_, a._CABINET, a.CABINET, a.CABINET_ FROM DIMAIN a LEFT OUTER JOIN OFMAIN b ON a.CABINET = b.UOID WHERE b.UOID IS NULL AND LEFT(a._UOID, 1) = '1';";

        /// <summary>
        /// Counts DIMAIN rows with the '1' prefix whose cabinet exists but has a NULL PARENT.
        /// </summary>
        const string SELECT_INVALID_CABINET_ROOTS =
 "SELECT COUNT(a.UOID) AS COUNTER FROM DIMAIN a LEFT OUTER JOIN OFMAIN b ON a.CABINET = b.UOID WHERE b.UOID IS NOT NULL AND LEFT(a._UOID, 1) = '1' AND b.PARENT IS NULL;";

        /// <summary>
        /// Sets each such cabinet's PARENT pair to its owning DIMAIN row and clears PARENT_. The
        /// UPDATE ... FROM join form lets the new values come from the joined DIMAIN row.
        /// </summary>
        const string UPDATE_INVALID_CABINET_ROOTS =
 "UPDATE OFMAIN SET _PARENT = a._UOID, PARENT = a.UOID, PARENT_ = NULL FROM DIMAIN a LEFT OUTER JOIN OFMAIN b ON a.CABINET = b.UOID WHERE b.UOID IS NOT NULL AND LEFT(a._UOID, 1) = '1' AND b.PARENT IS NULL;";

        /// <summary>
        /// Counts cabinets whose PARENT differs from the DIMAIN row that references them. Because
        /// &lt;&gt; with a NULL operand is never true, DIMAIN rows without a matching cabinet and
        /// cabinets with a NULL PARENT are both excluded; the root pass handles the latter.
        /// </summary>
        const string SELECT_INVALID_CABINETS_PARENTLINKS =
 "SELECT COUNT(a.UOID) AS COUNTER FROM DIMAIN a LEFT OUTER JOIN OFMAIN b ON a.CABINET = b.UOID WHERE b.PARENT <> a.UOID;";

        /// <summary>
        /// Rewrites the PARENT pair of each such cabinet to point at its owner; unlike the root
        /// update, it leaves PARENT_ untouched.
        /// </summary>
        const string UPDATE_INVALID_CABINETS_PARENTLINKS =
 "UPDATE OFMAIN SET _PARENT = a._UOID, PARENT = a.UOID FROM DIMAIN a LEFT OUTER JOIN OFMAIN b ON a.CABINET = b.UOID WHERE b.PARENT <> a.UOID;";

        /// <summary>
        /// Whole-row query for DIMAIN rows with _UOID '1111' whose FILEFOLDER matches no PFMAIN
        /// row; as with cabinets, a NULL FILEFOLDER also qualifies.
        /// </summary>
        const string SELECT_INVALID_FILEFOLDERS =
 "SELECT a._UOID, a.UOID, a.UOID_, a._FILEFOLDER, a.FILEFOLDER, a.FILEFOLDER_ FROM DIMAIN a LEFT OUTER JOIN PFMAIN b ON a.FILEFOLDER = b.UOID WHERE b.UOID IS NULL AND a._UOID = '1111';";

        /// <summary>
        /// Counts PFMAIN folders whose PARENT differs from the referencing DIMAIN row, with the
        /// same NULL behaviour as the cabinet parent-link count.
        /// </summary>
        const string SELECT_INVALID_FILEFOLDERS_PARENTLINKS =
 "SELECT COUNT(a.UOID) AS COUNTER FROM DIMAIN a LEFT OUTER JOIN PFMAIN b ON a.FILEFOLDER = b.UOID WHERE b.PARENT <> a.UOID;";

        /// <summary>
        /// Points each such folder back at its owning DIMAIN row.
        /// </summary>
        const string UPDATE_INVALID_FILEFOLDERS_PARENTLINKS =
 "UPDATE PFMAIN SET _PARENT = a._UOID, PARENT = a.UOID FROM DIMAIN a LEFT OUTER JOIN PFMAIN b ON a.FILEFOLDER = b.UOID WHERE b.PARENT <> a.UOID;";

        /// <summary>
        /// Counts OFMAIN rows whose _UOID begins with '22' and whose non-empty PARENT names no
        /// OFMAIN row.
        /// </summary>
        const string SELECT_INVALID_DOCUMENT_PARENTLINKS =
 "SELECT COUNT(a.UOID) AS COUNTER FROM OFMAIN a LEFT OUTER JOIN OFMAIN b ON a.PARENT = b.UOID WHERE b.UOID IS NULL AND LEFT(a._UOID, 2) = '22' AND a.PARENT IS NOT NULL AND a.PARENT <> '';";

        /// <summary>
        /// Clears all three PARENT columns of those rows, detaching them rather than attaching them
        /// elsewhere.
        /// </summary>
        const string UPDATE_INVALID_DOCUMENT_PARENTLINKS =
 "UPDATE OFMAIN SET _PARENT = NULL, PARENT = NULL, PARENT_ = NULL WHERE UOID IN (SELECT a.UOID FROM OFMAIN a LEFT OUTER JOIN OFMAIN b ON a.PARENT = b.UOID WHERE b.UOID IS NULL AND LEFT(a._UOID, 2) = '22' AND a.PARENT IS NOT NULL AND a.PARENT <> '');";

        #endregion

        #region IProgress
        /// <summary>
        /// Total work units announced so far. Execute sets it to 1, and each step adds the number
        /// of rows, query results or types it is about to process.
        /// </summary>
        private double toDo;
        /// <summary>
        /// Work units completed; steps raise it by one for each processed row, count result or
        /// type.
        /// </summary>
        private double done;


        /// <summary>
        /// Current progress in percent.
        /// </summary>
        public double Progress
        {
            get
            {
                double progress = 0;
                if (toDo > 0)
                {
                    progress = done / toDo * 100;
                }
                return progress;
            }
        }

        /// <summary>
        /// Flags that the process is currently active.
        /// </summary>
        public bool IsActive
        {
            // Set to true only by ExecuteAsync before the work starts, and reset to false in
            // Execute's finally block. A direct call to Execute therefore never raises it, but
            // does clear it.
            get;
            private set;
        }

        /// <summary>
        /// Last caught exception.
        /// </summary>
        public Exception Exception
        {
            // Assigned only when Execute runs with throwOnError false. It is not cleared when a
            // new run starts, so it still holds the last failure after later runs succeed.
            get;
            private set;
        }

        /// <summary>
        /// Separate file log written only by VerifyReferentialIntegrity, which replaces it on each
        /// run; it stays null until that step has run at least once.
        /// </summary>
        protected Common.Core.FileLogging FileLogging
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// Returns at once if the instance is already marked active; otherwise it marks it active
        /// and runs Execute on the thread pool with throwOnError false. Failures therefore end up
        /// in the Exception property instead of being thrown from this async void method. The force
        /// flag is passed through unchanged.
        /// </summary>
        public async void ExecuteAsync(bool force)
        {
            if (!this.IsActive)
            {
                this.IsActive = true;

                await Task.Run(() =>
                {
                    Execute(false, force);
                });
            }
        }

        /// <summary>
        /// With force false, the repair runs only when the status file requests it; with force
        /// true, it always runs. throwOnError decides whether the catch block rethrows or stores
        /// the exception in the Exception property.
        /// </summary>
        public void Execute(bool throwOnError, bool force)
        {
            try
            {
                done = 0;
                toDo = 1;

                Logging.Write("Update Invalid Links, force '{0}' ...", LoggingSeverity.Information, force);


                bool executeAtStartup = false;

                string filename = Path.Combine(CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().LogDirectory, UPDATE_INVALID_LINKS_STATUS_XML);
                // A missing status file counts as no request, so only an existing file whose
                // ExecuteAtStartUp is true turns executeAtStartup on.
                if (File.Exists(filename))
                {
                    var overwriteSettings = XmlHelper.XmlUnSerialize<UpdateInvalidLinks>(filename);
                    executeAtStartup = overwriteSettings.ExecuteAtStartUp;

                    // Clearing the flag right after reading it consumes the request, so one
                    // request triggers one run. If that run then fails, the catch block writes
                    // true again, and the next non-forced Execute retries.
                    if (overwriteSettings.ExecuteAtStartUp)
                    {
                        SetExecuteAtStartUp(false);
                    }
                }


                // The order of the steps matters. UpdateInvalidCabinets moves OFMAIN rows whose
                // PARENT named a lost cabinet under a newly created root. Only after that does
                // UpdateInvalidDocumentFolders clear PARENT on '22' rows whose parent is missing;
                // in the reverse order, such rows would be detached before they could be
                // reattached. The targeted repairs also run before VerifyReferentialIntegrity, so
                // the links they redirect are already valid when the generic pass counts.
                if (executeAtStartup || force)
                {
                    UpdateInvalidCompanyPrefs();
                    UpdateInvalidInvoices();
                    UpdateInvalidCabinets();
                    UpdateInvalidFileFolders();
                    UpdateInvalidDocumentFolders();
                    UpdateInvalidPriceGroupLinks();
                    UpdateInvalidManagingCompanies();
                    UpdateInvalidMedicalDoctors();
                    UpdateInvalidMedicalDoctorReports();
                    UpdateInvalidCommissionItemLinks();
                    VerifyReferentialIntegrity();
                    UpdateInvalidInvoicePreferences();
                    // Cleared again after a successful run, which also rewrites the file with the
                    // current client name and session id.
                    SetExecuteAtStartUp(false);
                    Logging.Write("Update Invalid Links finished successfully.", LoggingSeverity.Information);
                }
                else
                {
                    Logging.Write("Update Invalid Links skipped.", LoggingSeverity.Information);
                }
            }
            catch (Exception ex)
            {
                // Any exception from a step marks the status file so that the repair runs again on
                // the next non-forced Execute. Work committed or executed by steps that finished
                // before the failure is not rolled back here.
                SetExecuteAtStartUp(true);

                Logging.WriteException(ex);

                // With throwOnError the exception leaves Execute after being logged; otherwise it
                // is stored and Execute returns normally.
                if (throwOnError)
                {
                    throw ex;
                }
                else
                {
                    this.Exception = ex;
                }
            }
            finally
            {
                // Runs on both paths, so ExecuteAsync can start a new run after a failure.
                this.IsActive = false;
            }
        }

        /// <summary>
        /// Overwrites the status file with the flag plus the client machine name and session id
        /// reported by RemoteDesktopServicesHelper. Execute reads back only ExecuteAtStartUp; the
        /// other two values are just recorded in the file.
        /// </summary>
        public void SetExecuteAtStartUp(bool executeAtStartUp)
        {
            string filename = Path.Combine(CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().LogDirectory, UPDATE_INVALID_LINKS_STATUS_XML);

            XmlHelper.XmlSerialize(new UpdateInvalidLinks()
            {
                ExecuteAtStartUp = executeAtStartUp,
                ClientName = RemoteDesktopServicesHelper.GetClientMachineName(false),
                ClientSessionId = RemoteDesktopServicesHelper.GetClientSessionID()
            }, filename);
        }

        private void UpdateInvalidCompanyPrefs()
        {
            try
            {
                Logging.Write("Update Invalid Company Preferences ...", LoggingSeverity.Information);

                using (UnitOfWork uow = new UnitOfWork())
                {
                    toDo += 1;

                    string command = UPDATE_INVALID_COMPANYPREFS;
                    int result = uow.ExecuteNonQuery(command);
                    if (result > 0)
                    {
                        Logging.Write("updated '{0}' invalid Company Preferences.", LoggingSeverity.Success, result);
                    }
                }

                Logging.Write("Update Invalid Company Preferences finished successfully.", LoggingSeverity.Information);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads every CompanyPreferences object that has a Company but no ManagingCompany and
        /// copies Company into ManagingCompany. All changes are saved by one CommitChanges after
        /// the loop, so nothing from this step is saved before every object has been updated. An
        /// empty result still commits, with nothing to save.
        /// </summary>
        private void UpdateInvalidManagingCompanies()
        {
            try
            {
                Logging.Write("Update Invalid Managing Companies ...", LoggingSeverity.Information);

                using (UnitOfWork uow = new UnitOfWork())
                {
                    var prefs = new XPQuery<CompanyPreferences>(uow).Where(pref => pref.Company != null && pref.ManagingCompany == null).ToList();
                    // Adds one unit per object found, and the loop below completes one unit per
                    // object, so this step's share of progress is fully counted off.
                    toDo += prefs.Count;
                    Logging.Write("found invalid ManagingCompany for '{0}'.", LoggingSeverity.Success, prefs.Count);

                    foreach (var pref in prefs)
                    {
                        pref.ManagingCompany = pref.Company;
                        Logging.Write("update invalid ManagingCompany for '{0}'.", LoggingSeverity.Success, pref.Company.DisplayCaption);
                        done += 1;
                    }

                    uow.CommitChanges();
                }

                Logging.Write("Update Invalid Managing Companies finished successfully.", LoggingSeverity.Information);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the successor statement and then the predecessor statement, adding and completing
        /// one unit for each. Both set the pair to NULL, which the NOT NULL guard excludes, so a
        /// second run finds nothing left to clear.
        /// </summary>
        private void UpdateInvalidInvoices()
        {
            try
            {
                Logging.Write("Update Invalid Invoices ...", LoggingSeverity.Information);

                using (UnitOfWork uow = new UnitOfWork())
                {
                    toDo += 1;
                    string command = UPDATE_INVALID_INVOICE_SUCCESSORS;
                    int result = uow.ExecuteNonQuery(command);
                    if (result > 0)
                    {
                        Logging.Write("updated '{0}' invalid Successor Links.", LoggingSeverity.Success, result);
                    }
                    done += 1;

                    toDo += 1;
                    command = UPDATE_INVALID_INVOICE_PREDECCESSORS;
                    result = uow.ExecuteNonQuery(command);
                    if (result > 0)
                    {
                        Logging.Write("updated '{0}' invalid Predeccessor Links.", LoggingSeverity.Success, result);
                    }
                    done += 1;
                }

                Logging.Write("Update Invalid Invoices finished successfully.", LoggingSeverity.Information);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Works per invoice rather than with one UPDATE: it reads the matching UOIDs, loads each
        /// Invoice by key and calls SetPreferences to fill in the values.
        /// </summary>
        private void UpdateInvalidInvoicePreferences()
        {
            try
            {
                Logging.Write("Update Invalid Invoice Preferences ...", LoggingSeverity.Information);

                using (UnitOfWork uow = new UnitOfWork())
                {
                    string command = SELECT_INVALID_INVOICE_PREFERENCES;
                    // ExecuteQueryWithMetadata returns the column description in ResultSet[0] and
                    // the data rows in ResultSet[1], which is why every step reads index 1.
                    // GetColumnNames supplies the position of each named column within row.Values.
                    var result = uow.ExecuteQueryWithMetadata(command);
                    var columnNames = result.GetColumnNames();
                    toDo += result.ResultSet[1].Rows.Count();
                    foreach (var row in result.ResultSet[1].Rows)
                    {
                        // Rows with a NULL or empty UOID are skipped but still counted in done, so
                        // progress advances by exactly one per returned row.
                        if (row.Values[columnNames["UOID"]] != null)
                        {
                            string uoid = row.Values[columnNames["UOID"]].ToString();
                            Logging.Write("found invalid Preferences for Invoice '{0}'.", LoggingSeverity.Success, uoid);

                            if (!string.IsNullOrEmpty(uoid))
                            {
                                // A key that loads no invoice is passed over without error and
                                // without a commit.
                                Invoice invoice = uow.GetObjectByKey<Invoice>(uoid);
                                if (invoice != null)
                                {
                                    invoice.SetPreferences();
                                    Logging.Write("updated Preferences for Invoice '{0}'.", LoggingSeverity.Success, invoice.UOID);
                                    // Committing inside the loop saves each invoice as soon as it
                                    // is updated, so a failure on a later invoice leaves the
                                    // earlier ones already repaired.
                                    uow.CommitChanges();
                                }
                            }
                        }

                        done += 1;
                    }
                }

                Logging.Write("Update Invalid Invoice Preferences  finished successfully.", LoggingSeverity.Information);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Redirects dangling price group links instead of clearing them. The replacement is the
        /// Group flagged IsDefaultGroup, or else the first Group the query returns.
        /// </summary>
        private void UpdateInvalidPriceGroupLinks()
        {
            try
            {
                Logging.Write("Update Invalid PriceGroup Links ...", LoggingSeverity.Success);

                using (UnitOfWork uow = new UnitOfWork())
                {
                    string classID = null;
                    string uoid = null;

                    var defaultGroup = new XPQuery<Group>(uow).Where(group => group.IsDefaultGroup == true).FirstOrDefault();
                    if (defaultGroup == null)
                    {
                        defaultGroup = new XPQuery<Group>(uow).FirstOrDefault();
                    }

                    // If no Group exists at all, classID and uoid stay null and string.Format
                    // inserts empty strings for them, so the updates below write '' into both
                    // PRICEGROUP columns.
                    if (defaultGroup != null)
                    {
                        classID = defaultGroup.ClassID;
                        uoid = defaultGroup.UOID;
                    }

                    #region NoName

                    string command = SELECT_INVALID_NONAME_PRICEGROUPS;
                    var result = uow.ExecuteQueryWithMetadata(command);
                    var columnNames = result.GetColumnNames();
                    toDo += result.ResultSet[1].Rows.Count();
                    foreach (var row in result.ResultSet[1].Rows)
                    {
                        int count = (int)row.Values[columnNames["COUNTER"]];
                        Logging.Write("found '{0}' invalid NoName -> PriceGroup Links.", LoggingSeverity.Success, count);

                        if (count > 0)
                        {
                            // The placeholders are filled in order: the class id goes into
                            // _PRICEGROUP and the UOID into PRICEGROUP.
                            command = string.Format(UPDATE_INVALID_NONAME_PRICEGROUPS, classID, uoid);
                            int result_cmd = uow.ExecuteNonQuery(command);
                            if (result_cmd > 0)
                            {
                                Logging.Write("updated '{0}' invalid NoName -> PriceGroup Links.", LoggingSeverity.Success, result_cmd);
                            }
                        }

                        done += 1;
                    }


                    // Same count-then-update pass for case price groups, reusing the replacement
                    // group chosen above.
                    command = SELECT_INVALID_CASES_PRICEGROUPS;
                    result = uow.ExecuteQueryWithMetadata(command);
                    columnNames = result.GetColumnNames();
                    toDo += result.ResultSet[1].Rows.Count();
                    foreach (var row in result.ResultSet[1].Rows)
                    {
                        int count = (int)row.Values[columnNames["COUNTER"]];
                        Logging.Write("found '{0}' invalid Cases -> PriceGroup Links.", LoggingSeverity.Success, count);

                        if (count > 0)
                        {
                            command = string.Format(UPDATE_INVALID_CASES_PRICEGROUPS, classID, uoid);
                            int result_cmd = uow.ExecuteNonQuery(command);
                            if (result_cmd > 0)
                            {
                                Logging.Write("updated '{0}' invalid Cases -> PriceGroup Links.", LoggingSeverity.Success, result_cmd);
                            }
                        }

                        done += 1;
                    }

                    #endregion

                }

                Logging.Write("Update Invalid PriceGroup Links finished successfully.", LoggingSeverity.Success);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Clears dangling commission links on ICITEMS with the count-then-update pattern; no
        /// replacement object is involved.
        /// </summary>
        private void UpdateInvalidCommissionItemLinks()
        {
            try
            {
                Logging.Write("Update Invalid CommissionItem Links ...", LoggingSeverity.Success);

                using (UnitOfWork uow = new UnitOfWork())
                {
                    string command = SELECT_INVALID_COMMISSION_ITEMS;
                    var result = uow.ExecuteQueryWithMetadata(command);
                    var columnNames = result.GetColumnNames();
                    toDo += result.ResultSet[1].Rows.Count();
                    foreach (var row in result.ResultSet[1].Rows)
                    {
                        int count = (int)row.Values[columnNames["COUNTER"]];
                        Logging.Write("found '{0}' invalid InvoiceCaseItem -> CommissionItem Links.", LoggingSeverity.Success, count);

                        if (count > 0)
                        {
                            command = string.Format(UPDATE_INVALID_COMMISSION_ITEMS);
                            int result_cmd = uow.ExecuteNonQuery(command);
                            if (result_cmd > 0)
                            {
                                Logging.Write("updated '{0}' invalid InvoiceCaseItem -> CommissionItem Links.", LoggingSeverity.Success, result_cmd);
                            }
                        }

                        done += 1;
                    }
                }

                Logging.Write("Update Invalid CommissionItem Links finished successfully.", LoggingSeverity.Success);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Finds or creates a default doctor, then redirects every dangling doctor link on patient
        /// rows and on cases to it.
        /// </summary>
        private void UpdateInvalidMedicalDoctors()
        {
            try
            {
                Logging.Write("Update Invalid MedicalDoctors ...", LoggingSeverity.Success);

                using (UnitOfWork uow = new UnitOfWork())
                {
                    // Compares UserKey for an exact match. The same value is written when the
                    // doctor is created, so a later run finds the doctor created here instead of
                    // creating another one.
                    var defaultDoctor = new XPQuery<MedicalDoctor>(uow).Where(d => d.UserKey == "UNBEKANNT%").FirstOrDefault();
                    if (defaultDoctor == null)
                    {
                        defaultDoctor = new MedicalDoctor(uow);
                        defaultDoctor.UserKey = "UNBEKANNT%";
                        defaultDoctor.DoctorsNo = "999999999";
                        defaultDoctor.MDInstitutionNo = "999999999";
                        defaultDoctor.Lastname = "Standardarzt";
                        defaultDoctor.DefaultDoctor = true;

                        // Committed before its UOID and ClassID are read, so the row is saved
                        // before the raw UPDATE statements below point links at it.
                        uow.CommitChanges();

                        Logging.Write("created new DefaultDoctor Object '{0}' of Type '{1}'", LoggingSeverity.Success, defaultDoctor.UOID, defaultDoctor.ClassID);
                    }

                    string uoid = defaultDoctor.UOID;
                    string classID = defaultDoctor.ClassID;

                    // Patient pass: the count and update constants limit it to DIMAIN rows with
                    // _UOID '1111'.
                    string command = SELECT_INVALID_PATIENT_MEDICALDOCTORS;
                    var result = uow.ExecuteQueryWithMetadata(command);
                    var columnNames = result.GetColumnNames();
                    toDo += result.ResultSet[1].Rows.Count();
                    foreach (var row in result.ResultSet[1].Rows)
                    {
                        int count = (int)row.Values[columnNames["COUNTER"]];
                        Logging.Write("found '{0}' invalid Patient -> MedicalDoctor Links.", LoggingSeverity.Success, count);

                        if (count > 0)
                        {
                            command = string.Format(UPDATE_INVALID_PATIENT_MEDICALDOCTORS, classID, uoid);
                            int result_cmd = uow.ExecuteNonQuery(command);
                            if (result_cmd > 0)
                            {
                                Logging.Write("updated '{0}' invalid Patient -> MedicalDoctor Links.", LoggingSeverity.Success, result_cmd);
                            }
                        }

                        done += 1;
                    }


                    // Case pass, redirecting to the same doctor as the patient pass.
                    command = SELECT_INVALID_CASES_MEDICALDOCTORS;
                    result = uow.ExecuteQueryWithMetadata(command);
                    columnNames = result.GetColumnNames();
                    toDo += result.ResultSet[1].Rows.Count();
                    foreach (var row in result.ResultSet[1].Rows)
                    {
                        int count = (int)row.Values[columnNames["COUNTER"]];
                        Logging.Write("found '{0}' invalid Cases -> MedicalDoctor Links.", LoggingSeverity.Success, count);

                        if (count > 0)
                        {
                            command = string.Format(UPDATE_INVALID_CASES_MEDICALDOCTORS, classID, uoid);
                            int result_cmd = uow.ExecuteNonQuery(command);
                            if (result_cmd > 0)
                            {
                                Logging.Write("updated '{0}' invalid Cases -> MedicalDoctor Links.", LoggingSeverity.Success, result_cmd);
                            }
                        }

                        done += 1;
                    }
                }

                Logging.Write("Update Invalid MedicalDoctors finished successfully.", LoggingSeverity.Success);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Clears dangling MDREPORT links on cases with the count-then-update pattern.
        /// </summary>
        private void UpdateInvalidMedicalDoctorReports()
        {
            try
            {
                Logging.Write("Update Invalid MedicalDoctorReports ...", LoggingSeverity.Success);

                using (UnitOfWork uow = new UnitOfWork())
                {
                    string command = SELECT_INVALID_CASES_MEDICALDOCTOR_REPORTS;
                    var result = uow.ExecuteQueryWithMetadata(command);
                    var columnNames = result.GetColumnNames();
                    toDo += result.ResultSet[1].Rows.Count();
                    foreach (var row in result.ResultSet[1].Rows)
                    {
                        int count = (int)row.Values[columnNames["COUNTER"]];
                        Logging.Write("found '{0}' invalid InvoiceCase -> MDReport Links.", LoggingSeverity.Success, count);

                        if (count > 0)
                        {
                            command = string.Format(UPDATE_INVALID_CASES_MEDICALDOCTOR_REPORTS);
                            int result_cmd = uow.ExecuteNonQuery(command);
                            if (result_cmd > 0)
                            {
                                Logging.Write("updated '{0}' invalid InvoiceCase -> MDReport Links.", LoggingSeverity.Success, result_cmd);
                            }
                        }

                        done += 1;
                    }
                }

                Logging.Write("Update Invalid MedicalDoctorReports finished successfully.", LoggingSeverity.Success);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Makes three passes over cabinets in one UnitOfWork. The method has no try/catch of its
        /// own, so its exceptions reach Execute just as the rethrown ones from the other steps do.
        /// </summary>
        private void UpdateInvalidCabinets()
        {
            Logging.Write("Update Invalid Cabinets ...", LoggingSeverity.Information);

            using (UnitOfWork uow = new UnitOfWork())
            {
                // Pass one: cabinets that exist and have a non-NULL PARENT other than their owning
                // DIMAIN row are pointed back at that row.
                string command = SELECT_INVALID_CABINETS_PARENTLINKS;
                var result = uow.ExecuteQueryWithMetadata(command);
                var columnNames = result.GetColumnNames();
                toDo += result.ResultSet[1].Rows.Count();
                foreach (var row in result.ResultSet[1].Rows)
                {
                    int count = (int)row.Values[columnNames["COUNTER"]];
                    Logging.Write("found '{0}' invalid OFMAIN.PARENT -> DIMAIN.UOID Links.", LoggingSeverity.Success, count);

                    if (count > 0)
                    {
                        command = string.Format(UPDATE_INVALID_CABINETS_PARENTLINKS);
                        int result_cmd = uow.ExecuteNonQuery(command);
                        if (result_cmd > 0)
                        {
                            Logging.Write("updated '{0}' invalid OFMAIN.PARENT -> DIMAIN.UOID Links.", LoggingSeverity.Success, result_cmd);
                        }
                    }

                    done += 1;
                }

                // Pass two: cabinets of DIMAIN rows with the '1' prefix that have no PARENT at all
                // get their owner as PARENT.
                command = SELECT_INVALID_CABINET_ROOTS;
                result = uow.ExecuteQueryWithMetadata(command);
                columnNames = result.GetColumnNames();
                toDo += result.ResultSet[1].Rows.Count();
                foreach (var row in result.ResultSet[1].Rows)
                {
                    int count = (int)row.Values[columnNames["COUNTER"]];
                    Logging.Write("found '{0}' empty OFMAIN.PARENT -> DIMAIN.UOID Links.", LoggingSeverity.Success, count);

                    if (count > 0)
                    {
                        command = string.Format(UPDATE_INVALID_CABINET_ROOTS);
                        int result_cmd = uow.ExecuteNonQuery(command);
                        if (result_cmd > 0)
                        {
                            Logging.Write("updated '{0}' empty OFMAIN.PARENT -> DIMAIN.UOID Links.", LoggingSeverity.Success, result_cmd);
                        }
                    }

                    done += 1;
                }

                // Pass three: each DIMAIN row whose cabinet is missing gets a new one. Example:
                // row X references cabinet C, which no longer exists. A RootFolder R is created,
                // X.CABINET becomes R, R.PARENT becomes X, and every OFMAIN row whose PARENT was C
                // is moved under R.
                command = SELECT_INVALID_CABINETS;
                result = uow.ExecuteQueryWithMetadata(command);
                columnNames = result.GetColumnNames();
                toDo += result.ResultSet[1].Rows.Count();
                foreach (var row in result.ResultSet[1].Rows)
                {
                    string dataic_classeId = row.Values[columnNames["_UOID"]].ToString();
                    string dataic_class_uoid = row.Values[columnNames["UOID"]].ToString();
                    string invalid_cabinet_uoid = string.Empty;
                    // A NULL CABINET leaves invalid_cabinet_uoid empty, which later skips moving
                    // orphaned children; such rows still receive a new root.
                    if (row.Values[columnNames["CABINET"]] != null)
                    {
                        invalid_cabinet_uoid = row.Values[columnNames["CABINET"]].ToString();
                    }
                    Logging.Write("found Invalid Cabinet Link '{0}' for Object '{1}' of Type '{2}'.", LoggingSeverity.Success, invalid_cabinet_uoid, dataic_class_uoid, dataic_classeId);
                    

                    var new_cabinet = new RootFolder(uow)
                    {
                        Caption = "Root"
                    };

                    // Commits the new folder before its ClassID and UOID are read and before the
                    // raw UPDATE on OFMAIN addresses it by UOID; without the commit, that update
                    // would find no row.
                    uow.CommitChanges();

                    string cabinet_classId = new_cabinet.ClassID;
                    string cabinet_uoid = new_cabinet.UOID;

                    Logging.Write("created new RootFolder '{0}' of Type '{1}'.", LoggingSeverity.Success, cabinet_uoid, cabinet_classId);

                    // Points the DIMAIN row's CABINET pair at the new folder; only this one row,
                    // selected by UOID, is changed.
                    command = string.Format("UPDATE DIMAIN SET _CABINET = '{0}', CABINET = '{1}' WHERE UOID = '{2}';", cabinet_classId, cabinet_uoid, dataic_class_uoid);
                    int result_cmd = uow.ExecuteNonQuery(command);
                    if (result_cmd > 0)
                    {
                        Logging.Write("updated Cabinet Link '{0}' for Object '{1}' of Type '{2}'.", LoggingSeverity.Success, cabinet_uoid, dataic_class_uoid, dataic_classeId);
                    }

                    // Sets the new folder's PARENT pair to the owning DIMAIN row, the same link
                    // that pass one enforces for existing cabinets.
                    command = string.Format("UPDATE OFMAIN SET _PARENT = '{0}', PARENT = '{1}' WHERE UOID = '{2}';", dataic_classeId, dataic_class_uoid, cabinet_uoid);
                    result_cmd = uow.ExecuteNonQuery(command);
                    if (result_cmd > 0)
                    {
                        Logging.Write("updated Parent Link '{0}' for Object '{1}' of Type '{2}'.", LoggingSeverity.Success, dataic_class_uoid, cabinet_uoid, cabinet_classId);
                    }

                    // Children are matched on PARENT alone, whatever their _PARENT value; the log
                    // reports how many rows were moved.
                    if (!string.IsNullOrEmpty(invalid_cabinet_uoid))
                    {
                        command = string.Format("UPDATE OFMAIN SET _PARENT ='{0}', PARENT = '{1}' WHERE PARENT = '{2}'", cabinet_classId, cabinet_uoid, invalid_cabinet_uoid);
                        result_cmd = uow.ExecuteNonQuery(command);
                        if (result_cmd > 0)
                        {
                            Logging.Write("updated Parent Link '{0}' for '{1}' Folders.", LoggingSeverity.Success, cabinet_uoid, result_cmd);
                        }
                    }

                    done += 1;
                }

                Logging.Write("Update Invalid Cabinets finished successfully.", LoggingSeverity.Information);
            }
        }

        /// <summary>
        /// Loads, by key as _NoName, every DIMAIN row whose _UOID begins with '1', except rows with
        /// _UOID '1119'. It throws InvalidOperationException for the first row that does not load.
        /// </summary>
        private void VerifyDIObjects()
        {
            // Declared outside the try block so the catch block can log which object was being
            // loaded when the failure happened; it stays empty if the failure occurs before the
            // first row.
            string keyValue = string.Empty;

            try
            {
                Logging.Write("Verify DI Objects ...", LoggingSeverity.Information);

                using (UnitOfWork uow = new UnitOfWork())
                {
                    string command = "SELECT _UOID, UOID FROM DIMAIN WHERE LEFT(_UOID, 1) = '1';";
                    var result = uow.ExecuteQueryWithMetadata(command);
                    var columnNames = result.GetColumnNames();
                    toDo += result.ResultSet[1].Rows.Count();
                    foreach (var row in result.ResultSet[1].Rows)
                    {
                        string dataic_classeId = row.Values[columnNames["_UOID"]].ToString();
                        string dataic_class_uoid = row.Values[columnNames["UOID"]].ToString();

                        keyValue = string.Format("Object '{0}' of Type '{1}'", dataic_class_uoid, dataic_classeId);
                        Logging.Write("try to get {0}", LoggingSeverity.Debug, keyValue);

                        // Rows with _UOID '1119' are counted in done but not loaded.
                        if (!string.Equals(dataic_classeId, "1119", StringComparison.OrdinalIgnoreCase))
                        {
                            var _dataicEntity = uow.GetObjectByKey<_NoName>(dataic_class_uoid);
                            if (_dataicEntity == null)
                            {
                                throw new InvalidOperationException(string.Format("Beim anpassen der ungültigen Verknüpfung für das Objekt '{0}' vom Typ '{1}' ist ein Fehler aufgetreten.", dataic_class_uoid, dataic_classeId));
                            }
                        }

                        done += 1;
                    }
                }

                Logging.Write("Verify DI Objects finished successfully.", LoggingSeverity.Information);
            }
            catch (Exception)
            {
                Logging.Write("try to get {0} failed.", LoggingSeverity.Fatal, keyValue);
                throw;
            }
        }

        /// <summary>
        /// Same structure as the cabinet repair, applied to PFMAIN folders and limited to DIMAIN
        /// rows with _UOID '1111'. An extra step gives an empty patient folder a history entry.
        /// </summary>
        private void UpdateInvalidFileFolders()
        {
            try
            {
                Logging.Write("Update Invalid FileFolders ...", LoggingSeverity.Information);

                using (UnitOfWork uow = new UnitOfWork())
                {
                    // Pass one points folders whose PARENT is not their owning DIMAIN row back at
                    // that row.
                    string command = SELECT_INVALID_FILEFOLDERS_PARENTLINKS;
                    var result = uow.ExecuteQueryWithMetadata(command);
                    var columnNames = result.GetColumnNames();
                    toDo += result.ResultSet[1].Rows.Count();
                    foreach (var row in result.ResultSet[1].Rows)
                    {
                        int count = (int)row.Values[columnNames["COUNTER"]];
                        Logging.Write("found '{0}' invalid PFMAIN.PARENT -> DIMAIN.UOID Links.", LoggingSeverity.Success, count);

                        if (count > 0)
                        {
                            command = string.Format(UPDATE_INVALID_FILEFOLDERS_PARENTLINKS);
                            int result_cmd = uow.ExecuteNonQuery(command);
                            if (result_cmd > 0)
                            {
                                Logging.Write("updated '{0}' invalid PFMAIN.PARENT -> DIMAIN.UOID Links.", LoggingSeverity.Success, result_cmd);
                            }
                        }

                        done += 1;
                    }


                    // Pass two creates a new folder for each row whose FILEFOLDER is missing or
                    // NULL, commits it and links row and folder both ways. It then moves PFMAIN
                    // rows that pointed at the lost folder under the new one.
                    command = SELECT_INVALID_FILEFOLDERS;
                    result = uow.ExecuteQueryWithMetadata(command);
                    columnNames = result.GetColumnNames();
                    toDo += result.ResultSet[1].Rows.Count();
                    foreach (var row in result.ResultSet[1].Rows)
                    {
                        string dataic_classeId = row.Values[columnNames["_UOID"]].ToString();
                        string dataic_class_uoid = row.Values[columnNames["UOID"]].ToString();
                        string invalid_filefolder_uoid = string.Empty;
                        if (row.Values[columnNames["FILEFOLDER"]] != null)
                        {
                            invalid_filefolder_uoid = row.Values[columnNames["FILEFOLDER"]].ToString();
                        }
                        Logging.Write("found Invalid FileFolder Link '{0}' for Object '{1}' of Type '{2}'.", LoggingSeverity.Success, invalid_filefolder_uoid, dataic_class_uoid, dataic_classeId);


                        var new_filefolder = new PF.Folder(uow)
                        {
                            Caption = "File"
                        };

                        // The commit is needed before the raw update on PFMAIN addresses the new
                        // folder by UOID.
                        uow.CommitChanges();

                        string filefolder_classId = new_filefolder.ClassID;
                        string filefolder_uoid = new_filefolder.UOID;

                        Logging.Write("created new FileFolder '{0}' of Type '{1}'.", LoggingSeverity.Success, filefolder_uoid, filefolder_classId);

                        command = string.Format("UPDATE DIMAIN SET _FILEFOLDER = '{0}', FILEFOLDER = '{1}' WHERE UOID = '{2}';", filefolder_classId, filefolder_uoid, dataic_class_uoid);
                        int result_cmd = uow.ExecuteNonQuery(command);
                        if (result_cmd > 0)
                        {
                            Logging.Write("updated FileFolder Link '{0}' for Object '{1}' of Type '{2}'.", LoggingSeverity.Success, filefolder_uoid, dataic_class_uoid, dataic_classeId);
                        }

                        command = string.Format("UPDATE PFMAIN SET _PARENT = '{0}', PARENT = '{1}' WHERE UOID = '{2}';", dataic_classeId, dataic_class_uoid, filefolder_uoid);
                        result_cmd = uow.ExecuteNonQuery(command);
                        if (result_cmd > 0)
                        {
                            Logging.Write("updated Parent Link '{0}' for Object '{1}' of Type '{2}'.", LoggingSeverity.Success, dataic_class_uoid, filefolder_uoid, filefolder_classId);
                        }

                        if (!string.IsNullOrEmpty(invalid_filefolder_uoid))
                        {
                            command = string.Format("UPDATE PFMAIN SET _PARENT ='{0}', PARENT = '{1}' WHERE PARENT = '{2}'", filefolder_classId, filefolder_uoid, invalid_filefolder_uoid);
                            result_cmd = uow.ExecuteNonQuery(command);
                            if (result_cmd > 0)
                            {
                                Logging.Write("updated Parent Link '{0}' for '{1}' Entries.", LoggingSeverity.Success, filefolder_uoid, result_cmd);
                            }
                        }


                        #region HistoryEntry

                        // The row must load as a Patient; if it does not, the step throws and
                        // Execute marks the status file for another run. Changes already written
                        // for this row and for earlier rows are not undone by this method.
                        var patientEntity = uow.GetObjectByKey<Patient>(dataic_class_uoid);
                        if (patientEntity == null)
                        {
                            throw new InvalidOperationException(string.Format("Beim anpassen der ungültigen FileFolder-Verknüpfung für das Objekt '{0}' vom Typ '{1}' ist ein Fehler aufgetreten.", dataic_class_uoid, dataic_classeId));
                        }

                        // A history entry is added only when the folder has no members, so a
                        // folder that already holds entries does not get another one.
                        if (patientEntity != null && patientEntity.FileFolder.Members.Count() == 0)
                        {
                            var historyEntry = new HistorytEntry(uow);
                            // The caption is the current date in dd.MM.yyyy form followed by a
                            // fixed label.
                            historyEntry.Caption = string.Format("{0} {1}", DateTime.Now.ToString("dd.MM.yyyy"), "Behandlungshistorie");
                            historyEntry.IsPrintToPatientFile = true;
                            patientEntity.FileFolder.Members.Add(historyEntry);
                        }
                        #endregion

                        // Commits per row, saving the history entry together with the change to
                        // the folder's members.
                        uow.CommitChanges();
                        done += 1;
                    }

                    Logging.Write("Update Invalid FileFolders finished successfully.", LoggingSeverity.Information);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Detaches OFMAIN rows with the '22' prefix whose parent no longer exists, using the
        /// count-then-update pattern; Execute runs it after the cabinet repair.
        /// </summary>
        private void UpdateInvalidDocumentFolders()
        {
            try
            {
                Logging.Write("Update Invalid DocumentFolders ...", LoggingSeverity.Information);

                using (UnitOfWork uow = new UnitOfWork())
                {
                    string command = SELECT_INVALID_DOCUMENT_PARENTLINKS;
                    var result = uow.ExecuteQueryWithMetadata(command);
                    var columnNames = result.GetColumnNames();
                    toDo += result.ResultSet[1].Rows.Count();
                    foreach (var row in result.ResultSet[1].Rows)
                    {
                        int count = (int)row.Values[columnNames["COUNTER"]];
                        Logging.Write("found '{0}' invalid OFMAIN.PARENT -> OFMAIN.UOID Links.", LoggingSeverity.Success, count);

                        if (count > 0)
                        {
                            command = string.Format(UPDATE_INVALID_DOCUMENT_PARENTLINKS);
                            int result_cmd = uow.ExecuteNonQuery(command);
                            if (result_cmd > 0)
                            {
                                Logging.Write("updated '{0}' invalid OFMAIN.PARENT -> OFMAIN.UOID Links.", LoggingSeverity.Success, result_cmd);
                            }
                        }

                        done += 1;
                    }

                    Logging.Write("Update Invalid DocumentFolders finished successfully.", LoggingSeverity.Information);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Generic check driven by reflection: it collects the associations of the persistent
        /// entity types and lets AssociationInfo build the SQL that counts, lists and updates
        /// dangling links. Details go to a dedicated log file rather than to the main log.
        /// </summary>
        private void VerifyReferentialIntegrity()
        {
            try
            {
                // The file name comes from the data layer with "DBIL" as its argument; a new
                // FileLogging replaces any instance from an earlier run.
                string filename = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().GetLogFileName("DBIL");
                FileLogging = new Common.Core.FileLogging(filename);
                if (FileLogging == null)
                {
                    throw new InvalidOperationException(string.Format("Die Logdatei '{0}' für die Prüfung der Datenbankverknüpfungen konnte nicht erstellt werden.", filename));
                }

                FileLogging.Write("Verify Referential Integrity ...", LoggingSeverity.Information);

                using (UnitOfWork uow = new UnitOfWork())
                {
                    var types = Assembly.GetAssembly(typeof(DB.DBEntity)).GetTypes();
                    toDo += types.Count();

                    foreach (var type in types)
                    {
                        // Only concrete XPBaseEntity subclasses are checked; DBObjectType and
                        // anything derived from SchedulerEntity are excluded.
                        if (!type.IsAbstract && type != typeof(DBObjectType) && type.IsSubclassOf(typeof(XPBaseEntity)) && !type.IsSubclassOf(typeof(SchedulerEntity)))
                        {
                            var associations = GetAssociations(type);
                            foreach (var link in associations)
                            {
                                // Counting first means the listing and update queries run only for
                                // associations that actually have dangling rows.
                                string select_cmd = link.GetSQLCountCommand();
                                var result = uow.ExecuteQueryWithMetadata(select_cmd);
                                var columnNames = result.GetColumnNames();
                                foreach (var row in result.ResultSet[1].Rows)
                                {
                                    int count = (int)row.Values[columnNames["COUNTER"]];
                                    if (count > 0)
                                    {
                                        FileLogging.Write(string.Format("found '{0}' invalid  links from Table: '{1}', Column: '{2}' -> Table: '{3}', Column: '{4}'", count, link.SourceTableName, link.SourceColumnName, link.DestinationTableName, link.DestinationIdentityColumName), LoggingSeverity.Debug);

                                        // Each offending pair of source and destination identities
                                        // is written to the file log before the update, so the log
                                        // records the values as they were beforehand.
                                        string select_identities = link.GetSQLSelectCommand();
                                        var result_identities = uow.ExecuteQueryWithMetadata(select_identities);
                                        var columnNames_identities = result_identities.GetColumnNames();
                                        foreach (var row_identities in result_identities.ResultSet[1].Rows)
                                        {
                                            string source = (string)row_identities.Values[columnNames_identities["SOURCEIDENTITY"]];
                                            string destination = (string)row_identities.Values[columnNames_identities["DESTINATIONIDENTITY"]];
                                            FileLogging.Write(string.Format("found invalid  link from Table: '{1}', Column: '{2}', Value: '{0}' -> Table: '{3}', Column: '{4}', Value: '{5}'", source, link.SourceTableName, link.SourceColumnName, link.DestinationTableName, link.DestinationIdentityColumName, destination), LoggingSeverity.Debug);
                                        }

                                        // The update statement is logged in full and then
                                        // executed; what it changes is determined by
                                        // AssociationInfo.GetSQLUpdateCommand.
                                        string update_cmd = link.GetSQLUpdateCommand();
                                        FileLogging.Write(string.Format("Default UpdateCommand:" + Environment.NewLine + "{0}", update_cmd), LoggingSeverity.Information);

                                        int result_cmd = uow.ExecuteNonQuery(update_cmd);
                                        if (result_cmd > 0)
                                        {
                                            FileLogging.Write(string.Format("update '{0}' invalid  links from Table: '{1}', Column: '{2}' -> Table: '{3}', Column: '{4}'", result_cmd, link.SourceTableName, link.SourceColumnName, link.DestinationTableName, link.DestinationIdentityColumName), LoggingSeverity.Debug);
                                        }
                                    }
                                }
                            }
                        }

                        done += 1;
                    }
                }

                FileLogging.Write("Verify Referential Integrity finished successfully.", LoggingSeverity.Information);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds one AssociationInfo for each association property of entityType. The source table
        /// name is the MapTo of the first PersistentAttribute found on the type, including
        /// inherited ones; a type without such an attribute yields an empty list.
        /// </summary>
        private List<AssociationInfo> GetAssociations(Type entityType)
        {
            List<AssociationInfo> infos = new List<AssociationInfo>();

            try
            {
                var attributes = entityType.GetCustomAttributes(typeof(PersistentAttribute), true);
                if (attributes.Length > 0)
                {
                    PersistentAttribute sourceAttribute = (PersistentAttribute)attributes[0];
                    // Only public properties are examined, because GetProperties without binding
                    // flags returns just the public ones.
                    foreach (var property in entityType.GetProperties().ToList())
                    {
                        // The property-level attributes are read with inherit false, so only
                        // attributes declared on the property itself are used.
                        var persistentAttribute = (PersistentAttribute)Attribute.GetCustomAttribute(property, typeof(PersistentAttribute), false);
                        var associationAttribute = (AssociationAttribute)Attribute.GetCustomAttribute(property, typeof(AssociationAttribute), false);
                        if (associationAttribute != null)
                        {
                            // The association's target is the property's declared type; a property
                            // whose type carries no PersistentAttribute is skipped.
                            var destinationType = property.PropertyType;
                            var destinationAttributes = destinationType.GetCustomAttributes(typeof(PersistentAttribute), true);
                            if (destinationAttributes.Length > 0)
                            {
                                PersistentAttribute destinationAttribute = (PersistentAttribute)destinationAttributes[0];

                                // The column defaults to the property name and is replaced by the
                                // MapTo of the property's own PersistentAttribute when one is
                                // present. Example: a property Doctor marked Persistent("DOCTOR")
                                // maps to DOCTOR; without the attribute, the name Doctor is used.
                                string columnName = property.Name;
                                if (persistentAttribute != null)
                                {
                                    columnName = persistentAttribute.MapTo;
                                }

                                // The destination identity column name is the MapTo of the
                                // destination type's PersistentAttribute.
                                string destinationIdentityColumnName = destinationAttribute.MapTo;
                                var dataLayer = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>();
                                infos.Add(new AssociationInfo(entityType, sourceAttribute.MapTo, columnName, destinationType, destinationIdentityColumnName));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return infos;
        }
    }
}
