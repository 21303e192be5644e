/*
 * Polls an OCR output directory and raises FileFound for each matching original PDF that is new or
 * whose write time has changed since it was last reported. Setting Frequency builds the timer;
 * Work scans the directory, compares it with fileInfos, raises events through OnFileFound, and
 * then forgets entries whose files have gone, so a file that reappears is reported again.
 * Exceptions inside Work are logged and not rethrown.
 */
using sytevel.Common.Core;
using sytevel.Common.Core.RemoteDesktopServices;
using sytevel.Components.Abrechnungsfaelle.bl.EventArguments;
using sytevel.Config.Service.SYREVAN.Abrechnungsfaelle;
using sytevel.Core.bl.XPO.TZalravia.Database;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace sytevel.Components.Abrechnungsfaelle.bl.Workers
{
    public class CheckOutputDirectoryWorker : Common.Core.Worker.TimerControlledWorker
    {
        private int frequency;

        /// <summary>
        /// Interval in seconds. Assigning the current value does nothing; a value of zero or less
        /// is stored, but the timer is left untouched.
        /// </summary>
        public override int Frequency
        {
            get
            {
                return frequency;
            }

            set
            {
                if (this.frequency != value)
                {
                    this.frequency = value;            
                    if (frequency > 0)
                    {
                        // The old timer is disposed before a new one is made, so two timers don't
                        // both invoke TimerDelegate.
                        if (this.Timer != null)
                            this.Timer.Dispose();
            
                        this.DueTime = new TimeSpan(0, 0, this.frequency);
                        // A period of -1 ms turns off repeats, so this timer signals once, DueTime
                        // after creation; for example, a frequency of 30 gives one callback after
                        // 30 seconds.
                        this.Timer = new System.Threading.Timer(this.TimerDelegate, AutoEvent, this.DueTime, new TimeSpan(0, 0, 0, 0, -1));
                        Logging.Write(string.Format("initializing {1} worker thread, checking every {0} seconds", this.DueTime.TotalSeconds, this.Caption), LoggingSeverity.Information);

                    }
                }
            }
        }

        /// <summary>
        /// Files already reported, matched by name and compared by LastWriteTime so unchanged files
        /// raise no new event.
        /// </summary>
        private List<FileInfo> fileInfos;

        /// <summary>
        /// The base gets frequency 0 and an empty caption. The configured value then goes through
        /// the Frequency setter, which starts the timer only if the value is positive.
        /// </summary>
        public CheckOutputDirectoryWorker() : base(0, string.Empty)
        {

            var settings = new Settings();
            this.Frequency = settings.OCRCheckOutputDirectoryFrequency;
            this.fileInfos = new List<FileInfo>();
        }


        public delegate void FileFountEventHandler(object sender, FileFoundEventArgs args);
        public event FileFountEventHandler FileFound;

        /// <summary>
        /// IsWorking makes an overlapping call return at once, and the finally block clears it so a
        /// failed run doesn't block later ones.
        /// </summary>
        public override void Work(object stateInfo)
        {
            if (this.IsWorking)
            {
                Logging.Write(string.Format("{0} worker thread is already working", this.Caption), LoggingSeverity.Debug);
                return;
            }

            this.IsWorking = true;

            // The lock also serialises changes to fileInfos across calls.
            lock (this)
            {
                try
                {


                    TZalraviaDataLayer dataLayer = Common.Core.Xpo.CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>();
                    Logging.Write(string.Format("{0} worker thread start working", this.Caption), LoggingSeverity.Debug);

                    var settings = new Settings();

                    string directory = string.Empty;
                    // The scanned folder is the OCR output root with the data layer's Registration
                    // as a subfolder.
                    directory = Path.Combine(settings.OCROutputDirectory, dataLayer.Registration);

                    if (!Directory.Exists(directory))
                    {
                        // This exception lands in the catch below, so a missing folder is only
                        // logged and the run ends.
                        throw new DirectoryNotFoundException(string.Format("Das Verzeichnis '{0}' existiert nicht.", directory));
                    }

                    // Only top-level files named
                    // Registration_ClientMachine_SessionID_*_Original.pdf match, which limits hits
                    // to the current client session.
                    var pdfFileInfos = new DirectoryInfo(directory).GetFiles(string.Format("{0}_{1}_{2}_*_Original.pdf", dataLayer.Registration, RemoteDesktopServicesHelper.GetClientMachineName(false), RemoteDesktopServicesHelper.GetClientSessionID()), SearchOption.TopDirectoryOnly).ToList();
                    foreach (var pdfFileInfo in pdfFileInfos)
                    {
                        var existingFileInfo = this.fileInfos.Where(finfo => finfo.Name == pdfFileInfo.Name).FirstOrDefault();
                        // If the name is known but the write time differs, the entry is replaced
                        // and reported again; if the name is known and the time is equal, nothing
                        // happens; an unknown name is added and reported.
                        if (existingFileInfo != null && existingFileInfo.LastWriteTime != pdfFileInfo.LastWriteTime)
                        {
                            this.fileInfos.Remove(existingFileInfo);
                            this.fileInfos.Add(pdfFileInfo);
                            this.OnFileFound(this, new FileFoundEventArgs(pdfFileInfo.FullName));
                        }
                        else if (existingFileInfo == null)
                        {
                            this.fileInfos.Add(pdfFileInfo);
                            this.OnFileFound(this, new FileFoundEventArgs(pdfFileInfo.FullName));
                        }
                    }

                    // Entries whose name is missing from this scan are collected first and removed
                    // afterwards, because the list can't be changed while it is being enumerated.
                    var fileInfosToRemove = new List<FileInfo>();

                    foreach (var notifiedFileInfo in this.fileInfos)
                    {
                        var CorrespondingFileInfos = pdfFileInfos.Where(finfo => finfo.Name == notifiedFileInfo.Name).ToList();
                        if (CorrespondingFileInfos.Count() == 0)
                        {
                            fileInfosToRemove.Add(notifiedFileInfo);
                        }
                    }
                    foreach (var fileInfo in fileInfosToRemove)
                    {
                        this.fileInfos.Remove(fileInfo);
                    }
                }
                catch (Exception exc)
                {
                    Logging.WriteException(exc);
                }
                finally
                {
                    Logging.Write(string.Format("{0} worker thread end working", this.Caption), LoggingSeverity.Debug);
                    this.IsWorking = false;
                }

            }
        }

        /// <summary>
        /// Raises FileFound on the calling worker thread; if there are no subscribers, nothing
        /// happens.
        /// </summary>
        public void OnFileFound(object sender, FileFoundEventArgs e)
        {
            if (FileFound != null)
                FileFound(sender, e);

        }

        public override void Dispose()
        {
            base.Dispose();
        }

    }
}
