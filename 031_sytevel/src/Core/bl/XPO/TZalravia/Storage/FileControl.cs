using sytevel.Common.Core;
using sytevel.Common.Extensions;
using System;
using System.Diagnostics;
using System.IO;
using Process = System.Diagnostics.Process;

namespace sytevel.Core.bl.XPO.TZalravia.Storage
{
    public class FileControl : _FileControl
    {
        /// <summary>
        /// A semicolon-terminated list tested with Contains, so ".odt" matches ".odt;".
        /// </summary>
        private const string FILETYPES_OPENED_EXCLUSIVE = ".odt;";
        private const string FILETYPE_HMR = ".hmr";

        public override void Open()
        {
            try
            {
                if (!File.Exists(workFile))
                {
                    throw new FileNotFoundException(string.Format("Die Datei '{0}' existiert nicht.", workFile));
                }

                // SetAttributes replaces all attributes and leaves the file only read-only; Close
                // resets them to Normal before deleting.
                if (IsReadOnly)
                {
                    File.SetAttributes(workFile, FileAttributes.ReadOnly);
                }

                // These types are started through the shell with no lock file and no exit handler,
                // so Save only checks whether the file itself is locked.
                if (FILETYPES_OPENED_EXCLUSIVE.Contains(WorkFileExtension, StringComparison.OrdinalIgnoreCase))
                {
                    var process = new Process()
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            UseShellExecute = true,
                            FileName = workFile
                        }
                    };

                    if (process.Start())
                    {
                        isOpen = true;
                    }
                }
                else if(WorkFileExtension.Equals(FILETYPE_HMR, StringComparison.OrdinalIgnoreCase))
                {
                    // isOpen takes whatever form.Open returns.
                    var form = new HR.Form(this.workFile);

                    this.isOpen = form.Open();
                }
                else
                {
                    // The lock path is the work path plus ".LCK", e.g. C:\tmp\a.docx gives
                    // C:\tmp\a.docx.LCK; the file's text is the work path.
                    var lockFile = string.Format("{0}.LCK", workFile);

                    File.WriteAllText(lockFile, workFile);

                    if (!File.Exists(lockFile))
                    {
                        throw new FileNotFoundException(string.Format("Die Sperrdatei '{0} existiert nicht.", lockFile));
                    }

                    // EnableRaisingEvents is needed for Exited to fire; without it the lock file
                    // would stay and every Save would throw.
                    var process = new Process()
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            UseShellExecute = true,
                            FileName = workFile
                        },
                        EnableRaisingEvents = true
                    };

                    process.Exited += (s, e) =>
                    {
                        File.Delete(lockFile);

                        Common.Core.Logging.Write(string.Format("process '{0}' finished", process.StartInfo.FileName));
                    };

                    // Start returns false when no new process is started, such as when an existing
                    // process is reused; the lock is then removed at once and isOpen stays false.
                    if (!process.Start())
                    {
                        File.Delete(workFile + ".LCK");

                        Common.Core.Logging.Write(string.Format("process '{0}' failed to start", process.StartInfo.FileName));
                    }
                    else
                    {
                        Common.Core.Logging.Write(string.Format("process '{0}' started", process.StartInfo.FileName));

                        isOpen = true;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Refuses if a work file is already set and present. The template is copied to a temp file
        /// named by a GUID in hex digits with the template's extension, and it is marked temporary
        /// so Close deletes it. Unlike CreateFromFile, this method does not call Open.
        /// </summary>
        public override bool CreateFromTemplate(string fileName, bool showDocument = true)
        {
            var result = false;

            try
            {
                if (!string.IsNullOrEmpty(workFile) && File.Exists(workFile))
                {
                    throw new IOException(string.Format("Die Datei '{0}' existiert bereits.", workFile));
                }

                var tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(fileName));

                this.workFile = tempFile;
                this.tempWorkFile = true;
                this.showDocument = showDocument;

                File.Copy(fileName, this.workFile);

                if (!File.Exists(this.workFile))
                {
                    throw new FileNotFoundException(string.Format("Die Datei '{0}' existiert nicht.", this.workFile));
                }

                result = true;
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Adopting the same path again is allowed; a different existing work file throws. The
        /// caller's file is used in place and is never deleted by Close. Open runs immediately, so
        /// its exceptions reach the caller.
        /// </summary>
        public override bool CreateFromFile(string fileName, bool showDocument = true)
        {
            var result = false;

            try
            {
                if (!string.IsNullOrEmpty(workFile) && File.Exists(workFile) && workFile != fileName)
                {
                    throw new IOException(string.Format("Die Datei '{0}' existiert bereits.", workFile));
                }

                this.workFile = fileName;
                this.tempWorkFile = false;
                this.showDocument = showDocument;

                this.Open();

                result = true;
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Writes nothing. Returns false when not open, and true when the file is present, not
        /// locked and has no .LCK file. If any of those checks fails, it throws.
        /// </summary>
        public override bool Save()
        {
            var result = false;

            try
            {
                if (this.isOpen)
                {
                    if (!File.Exists(workFile))
                    {
                        throw new FileNotFoundException(string.Format("Die Datei '{0}' existiert nicht.", workFile));
                    }

                    var fileInfo = new FileInfo(workFile);

                    if (fileInfo.IsFileLocked())
                    {
                        throw new IOException(string.Format("Die Datei '{0}' wird noch verwendet.", workFile));
                    }

                    if (File.Exists(workFile + ".LCK"))
                    {
                        throw new IOException(string.Format("Die Datei '{0}' wird noch verwendet.", workFile));
                    }

                    result = true;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Returns true whether or not the file still exists. The write time is stored before
        /// deletion so LastModified can still report it. Attributes are reset because a read-only
        /// file cannot be deleted.
        /// </summary>
        public override bool Close()
        {
            var result = false;

            try
            {
                if (File.Exists(this.workFile))
                {
                    this.lastModified = File.GetLastWriteTime(this.workFile);

                    // Only a work copy made by this control is removed; a file opened with
                    // CreateFromFile is the caller's own.
                    if (this.tempWorkFile)
                    {
                        File.SetAttributes(this.workFile, FileAttributes.Normal);
                        File.Delete(this.workFile);
                    }
                }

                result = true;
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        private bool OpenWithLockFile(string workfile)
        {
            var result = false;

            return result;
        }
    }
}
