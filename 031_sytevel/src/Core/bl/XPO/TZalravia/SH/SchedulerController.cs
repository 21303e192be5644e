/*
 * Starts and tracks one external scheduling executable per instance and keeps a location database
 * in step with it. Run picks the executable and command line from the program code, may copy a
 * patient into the location database through LocationSerialize, sets a semaphore and starts the
 * process. The process field is the shared state that IsActive, Show, Change and Close read.
 * Change acts only while that process is running, updating the semaphore and repeating the
 * location copy. Disposing releases the process handle but does not stop the program.
 */
using System;
using System.Data;
using System.Linq;
using System.ServiceModel;

using sytevel.Common.Core;
using sytevel.Common.Core.RemoteDesktopServices;
using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.DB;
using DBEntity = sytevel.Core.bl.XPO.TZalravia.DB.DBEntity;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Model;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using sytevel.Core.bl.XPO.TZalravia.SH;
using sytevel.Core.bl.XPO.TZalravia.SH.Enumerations;
using sytevel.Client.Core.Win32;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;
using System.Linq.Expressions;

using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.DI;

namespace sytevel.Core.bl.XPO.TZalravia.SH
{
    [NonPersistent]
    public class SchedulerController : IDisposable
    {
        /// <summary>
        /// Run uses the APP executable for most program codes, TOP for System_Reorg and Reorg, and
        /// BASE for MasterData.
        /// </summary>
        private const string XI_EXECUTABLE_APP = "XMIG.EXE";
        private const string XI_EXECUTABLE_TOP = "XTOP.EXE";
        private const string XI_EXECUTABLE_BASE = "XBASE.EXE";

        #region Fields...
        
        /// <summary>
        /// Set by each Run that gets past the IsActive check and never cleared, so IsActive and
        /// Show always refer to the last started process.
        /// </summary>
        private System.Diagnostics.Process process;

        #endregion
        
        #region Constructors...

        /// <summary>
        /// Initializes a new instance of the SchedulerController class.
        /// </summary>
        public SchedulerController()
        {
        }

        #endregion
        
        #region Methods...

        /// <summary>
        /// Changes the state of the semaphore.
        /// </summary>
        /// <param name="locationIdentity">The identification of the location.</param>
        /// <param name="programCode">The program that should be requested if the application is running</param>
        /// <param name="objectType">The type of the objectId</param>
        /// <param name="objectCode">The identification of the object.</param>
        public void Change(string locationIdentity, ProgramCodes programCode, int objectType, string objectCode)
        {
            // The key joins the value of GetClientMachineName(true) and the numeric program code
            // with an underscore: WS01 and code 7 give WS01_7. Run builds the same key, so Change
            // updates the entry Run created.
            string userIDAndProgramCode = string.Format("{0}_{1}", RemoteDesktopServicesHelper.GetClientMachineName(true), (int)programCode);
            if (IsActive() && !string.IsNullOrEmpty(userIDAndProgramCode))
            {
                // Nothing happens unless the started process is still running. A location id with
                // no data layer skips the semaphore but still runs LocationSerialize for
                // WithOrWithoutInvoiceCase.
                var dataLayer = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().GetLocationDataLayerById(locationIdentity);
                if (dataLayer != null)
                    dataLayer.ChangeSemaphore(userIDAndProgramCode, objectCode);

                if (programCode == ProgramCodes.WithOrWithoutInvoiceCase)
                    LocationSerialize(locationIdentity, objectType, objectCode);
            }
        }
                
        /// <summary>
        /// Start the scheduling module with the given parameters.
        /// </summary>
        /// <param name="locationUserKey">The key of the location.</param>
        /// <param name="programCode">The program code.</param>
        /// <param name="objectCode">The code of the object.</param>
        /// <param name="isWaitForExit">Determine if the application wait for exit</param>
        /// <param name="currentUserUOID">The UOID of the current user who is logged in</param>
        public void Run(string locationUserKey, ProgramCodes programCode, int objectType, string objectCode, bool isWaitForExit, string currentUserUOID)
        {
            // Only one process per controller: while the previous one runs, Run returns without
            // starting another or touching semaphores.
            if (IsActive())
                return;

            // Resolved before the folder checks because the APP branch below needs it for
            // LocationSerialize and for the semaphore's data layer.
            string locationIdentity = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().GetLocationIdentityByUserKey(locationUserKey);

            var appDirectory = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().ConfigurationSettings.GetSchedulerAppDirectory();
            // A missing setting and a missing folder both throw before any database write or
            // process start.
            if (string.IsNullOrEmpty(appDirectory))
                throw new InvalidOperationException(string.Format("Das Anwendungsverzeichnis für die Terminplanung ist nicht konfiguriert."));
            if (!System.IO.Directory.Exists(appDirectory))
                throw new DirectoryNotFoundException(string.Format("Das Anwendungsverzeichnis '{0}' für die Terminplanung existiert nicht.", appDirectory));

            string fileName = string.Empty;
            string arguments = string.Empty;
            string executablePath;

            // The argument shape depends on the code. BASE and TOP get /U:code:XX, while the APP
            // executable gets /U:code followed by :objectCode, or :XX when there is none.
            if (programCode == ProgramCodes.MasterData)
            {
                fileName = XI_EXECUTABLE_BASE;
                arguments = string.Format("/U:{0}:XX", (int)programCode);
            }
            else if (programCode == ProgramCodes.System_Reorg || programCode == ProgramCodes.Reorg)
            {
                fileName = XI_EXECUTABLE_TOP;
                arguments = string.Format("/U:{0}:XX", (int)programCode);
            }
            else
            {
                fileName = XI_EXECUTABLE_APP;
                arguments = string.Format("/U:{0}", (int)programCode);
                // For WithOrWithoutInvoiceCase the patient is copied into the location database
                // before the semaphore is set and before the executable is looked up.
                if (programCode == ProgramCodes.WithOrWithoutInvoiceCase)
                    LocationSerialize(locationIdentity, objectType, objectCode);

                if (!string.IsNullOrEmpty(objectCode))
                    arguments += string.Format(":{0}", objectCode);
                else
                    arguments += string.Format(":XX");


                // SetSemaphore is called only on this APP branch; BASE and TOP runs leave the
                // semaphore untouched.
                string userIDAndProgramCode = string.Format("{0}_{1}", RemoteDesktopServicesHelper.GetClientMachineName(true), (int)programCode);
                var dataLayer = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().GetLocationDataLayerById(locationIdentity);
                if (dataLayer != null)
                    dataLayer.SetSemaphore(userIDAndProgramCode, objectCode);
            }

            executablePath = Path.Combine(appDirectory, fileName);
            
            // Thrown for a missing file, after any location copy and semaphore write above have
            // already happened.
            if (!File.Exists(executablePath))
                throw new DirectoryNotFoundException(string.Format("Die Anwendung '{0}' für die Terminplanung existiert nicht.", executablePath));

            // Example: program code 12 on the APP executable with object code A1, user UOID U9 and
            // location key L2 gives /U:12:A1:U9:L2. With no object code and no user it gives
            // /U:12:XX:XX:L2, and an empty location key adds nothing.
            if (!string.IsNullOrEmpty(currentUserUOID))
                arguments += string.Format(":{0}", currentUserUOID);
            else
                arguments += string.Format(":XX");

            if (!string.IsNullOrEmpty(locationUserKey))
                arguments += string.Format(":{0}", locationUserKey);

            Logging.Write(string.Format("schedulerController run: '{0}', arguments: '{1}'", executablePath, arguments), LoggingSeverity.Debug);

            // The working directory is the scheduling folder. With isWaitForExit the caller blocks
            // until the program ends.
            process = new Process();
            process.StartInfo = new ProcessStartInfo();
            process.StartInfo.FileName = executablePath;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.WorkingDirectory = appDirectory;
            process.Start();

            if (isWaitForExit)
                process.WaitForExit();
        }

        /// <summary>
        /// Returns if the application is active.
        /// </summary>
        /// <returns>True the application is active, otherweise flase.</returns>
        public bool IsActive()
        {
            bool isActive = false;
            try
            {
                // HasExited is read only once a process has been started, so before any Run this
                // returns false.
                if ((process != null) && (!process.HasExited))
                    isActive = true;
            }
            catch (Exception)
            {
                throw;
            }

            return isActive;
        }

        /// <summary>
        /// Shows the window of the application if the application is active.
        /// </summary>
        public void Show()
        {
            try
            {
                // Does nothing if no process is running. MainWindowHandle can be zero for a
                // process that has no window yet, and the handle is passed on as it is.
                if (IsActive())
                    WindowHelper.ActivateWindow(process.MainWindowHandle);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Serialize the given invoice case in the scheduler location database
        /// </summary>
        /// <param name="objectUOID">The UOID of the invoice case.</param>
        private void LocationSerialize(string locationIdentity, int objectType, string objectUOID)
        {
            // Two units of work are open together: mainUOW reads the patient or invoice case from
            // the main database, and locationUOW writes the scheduling case. Only locationUOW is
            // committed or rolled back.
            var dataLayer = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>();
            using (var mainUOW = new UnitOfWork(dataLayer))
            using (var locationUOW = dataLayer.GetLocationUnitOfWorkById(locationIdentity))
            {
                IQueryable<SchedulingCase> schedulerCases = new XPQuery<SchedulingCase>(locationUOW);
                // If a scheduling case with this UOID already exists, nothing is written, so
                // repeated calls for the same object have no further effect.
                var schedulingCase = schedulerCases.Where<SchedulingCase>(scase => (scase.UOID == objectUOID)).FirstOrDefault<SchedulingCase>();
                if (schedulingCase == null)
                {
                    // Fall fuer XI nicht vorhanden, sollte nachgetragen  werden,
                    // da Status4 (Praxispruefung) an den Fall gebunden, und nur lokal gespeichert wird.
                    try
                    {
                        if (!locationUOW.InTransaction)
                            locationUOW.BeginTransaction();

                        // objectType is turned into a persistent class by the data layer. A UOID
                        // not found under that class gives null and the exception below, which the
                        // catch rolls back.
                        var caseObjectType = dataLayer.GetClassType(objectType);
                        var caseObject = mainUOW.GetObjectByKey(caseObjectType, objectUOID) as DBEntity;
                        Patient patient = null;
                        _InvoiceCase invoiceCase = null;
                        if (caseObject == null)
                        {
                            throw new InvalidOperationException(string.Format("Es wurde kein Patient oder Fall mit der ID '{0}' gefunden.", objectUOID));
                        }
                        if (caseObject.IsInstanceOf(typeof(Patient)))
                        {
                            patient = caseObject as Patient;
                        }
                        else if (caseObject.IsInstanceOf(typeof(_InvoiceCase)))
                        {
                            // For an invoice case the copy is made for its patient. If that
                            // patient already has a scheduling case, the empty transaction is
                            // committed and nothing is added.
                            invoiceCase = caseObject as _InvoiceCase;
                            patient = invoiceCase.Patient;
                            if (patient == null)
                            {
                                throw new InvalidOperationException(string.Format("Es wurde kein Patient für den Fall mit der ID '{0}' gefunden.", objectUOID));
                            }
                            if (schedulerCases.Where<SchedulingCase>(scase => (scase.UOID == patient.UOID)).FirstOrDefault<SchedulingCase>() != null)
                            {
                                locationUOW.CommitTransaction();
                                return;
                            }
                        }
                        
                        // An object that is neither Patient nor _InvoiceCase leaves patient null,
                        // so reading patient.UOID in the query below throws and the catch rolls
                        // back.
                        schedulingCase = new SchedulingCase(locationUOW);

                        // Finds this patient's case with an empty SuccessorCode, which is the end
                        // of the patient's chain. That case takes the PatientCode the new object
                        // holds at this point as its successor, and its own PatientCode becomes
                        // the new case's PredecessorCode.
                        SchedulingCase predecessB = schedulerCases.Where(scase => scase.PatientUOID == patient.UOID && string.IsNullOrEmpty(scase.SuccessorCode)).FirstOrDefault();
                        string predecessPatientCode = string.Empty;
                        if (predecessB != null)
                        {
                            predecessB.SuccessorCode = schedulingCase.PatientCode;
                            predecessPatientCode = predecessB.PatientCode;
                        }

                        // The new case is keyed by the patient's UOID rather than objectUOID,
                        // which is why an invoice-case call checks the patient's UOID above.
                        // FirstAppointment starts at today's date.
                        schedulingCase.FirstAppointment = DateTime.Today;
                        schedulingCase.Birthday = patient.Birthday;
                        schedulingCase.UOID = patient.UOID;
                        schedulingCase.PatientUOID = patient.UOID;
                        schedulingCase.PredecessorCode = predecessPatientCode;
                        schedulingCase.UserKey = patient.UserKey;
                        schedulingCase.Lastname = patient.Lastname;
                        schedulingCase.Firstname = patient.Firstname;
                        schedulingCase.Zip = patient.Zip;
                        schedulingCase.City = patient.City;
                        schedulingCase.Telephone = patient.Telephone;
                        schedulingCase.KeyCard = patient.KeyCard;

                        locationUOW.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        // Rolls back only the location unit of work; mainUOW is only read, and the
                        // using blocks dispose both.
                        locationUOW.RollbackTransaction();
                        throw;
                    }
                }
            }
        }

        #endregion


        #region IDisposable Members

        /// <summary>
        /// Releases the process of the scheduling application.
        /// </summary>
        public void Close()
        {
            try
            {
                // Releases the Process object only; the external program keeps running.
                if (process != null)
                    process.Dispose();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        #endregion
    }
}
