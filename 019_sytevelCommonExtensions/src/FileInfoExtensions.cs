/*
 * Copies and moves files without overwriting, checks whether a file can be opened exclusively, and
 * guesses a file's text encoding. Copy and Move both pass the requested target through
 * GetDestinationFileName, which appends a running number until the name is free, so an existing
 * file at the destination is never replaced. IsFileLocked and GetEncoding each open the file on
 * their own and release it before returning.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden für ein <see cref="System.IO.FileInfo"/> Objekt.
    /// </summary>
    public static class FileInfoExtensions
    {

        /// <summary>
        /// Kopiert eine Datei auf ein Ziel.
        /// </summary>
        /// <param name="sourceFileInfo"><see cref="System.IO.FileInfo"/>.</param>
        /// <param name="destFileName">Das Verzeichnis und der Name der Datei, die kopiert werden soll.</param>
        public static void Copy(this System.IO.FileInfo sourceFileInfo, string destFileName)
        {
            if (sourceFileInfo == null)
            {
                throw new System.ArgumentNullException(nameof(sourceFileInfo));
            }

            if (!sourceFileInfo.Exists)
            {
                throw new System.IO.FileNotFoundException($"Die Quelldatei '{sourceFileInfo.FullName}' existiert nicht.");
            }

            // The free name is chosen before copying; if another file appears under that name in
            // the meantime, File.Copy throws because it does not overwrite.
            var destinationFileName = GetDestinationFileName(destFileName);

            System.IO.File.Copy(sourceFileInfo.FullName, destinationFileName);
        }

        /// <summary>
        /// Verschiebt eine Datei auf ein Ziel.
        /// </summary>
        /// <param name="sourceFileInfo"><see cref="System.IO.FileInfo"/>.</param>
        /// <param name="destFileName">Das Verzeichnis und der Name der Datei, die verschoben werden soll.</param>
        public static void Move(this System.IO.FileInfo sourceFileInfo, string destFileName)
        {
            if (sourceFileInfo == null)
            {
                throw new System.ArgumentNullException(nameof(sourceFileInfo));
            }

            if (!sourceFileInfo.Exists)
            {
                throw new System.IO.FileNotFoundException($"Die Quelldatei '{sourceFileInfo.FullName}' existiert nicht.");
            }

            var destinationFileName = GetDestinationFileName(destFileName);

            // The same free-name rule as Copy applies; once this succeeds, the source no longer
            // exists at its old path.
            System.IO.File.Move(sourceFileInfo.FullName, destinationFileName);
        }

        /// <summary>
        /// For example, if a.txt and a-(1).txt both already exist in folder out, the loop tries
        /// a-(1).txt and then returns a-(2).txt. Each candidate is built from the original name, so
        /// suffixes never stack as a-(1)-(2).
        /// </summary>
        private static string GetDestinationFileName(string destFileName)
        {
            if (string.IsNullOrEmpty(destFileName))
            {
                throw new System.ArgumentNullException(nameof(destFileName));
            }

            var fileName = string.Empty;
            var count = 1;

            fileName = destFileName;

            // The name is returned unchanged when nothing exists there yet.
            while (System.IO.File.Exists(fileName))
            {
                fileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(destFileName), string.Format(CultureInfo.InvariantCulture, "{0}-({1}){2}", System.IO.Path.GetFileNameWithoutExtension(destFileName), count, System.IO.Path.GetExtension(destFileName)));
                count++;
            }

            return fileName;
        }

        /// <summary>
        /// Stellt fest, ob eine Datei gesperrt ist.
        /// </summary>
        /// <param name="file"><see cref="T:System.IO.FileInfo"/> Objekt.</param>
        /// <returns>
        /// <c>true</c> Datei ist gesperrt.<br/>
        /// <c>false</c> Datei ist nicht gesperrt.
        /// </returns>
        public static bool IsFileLocked(this FileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            FileStream stream = null;

            try
            {
                // FileShare.None demands exclusive access, so any other open handle makes this
                // fail. FileNotFoundException derives from IOException, so a missing file also
                // reports true. Errors such as UnauthorizedAccessException are not caught and
                // propagate to the caller.
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (stream != null)
                {
                    // Closing at once releases the probe handle, so the check itself leaves the
                    // file unlocked.
                    stream.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// Ermittelt die Textkodierung einer Datei.
        /// </summary>
        /// <param name="fileInfo"><see cref="T:System.IO.FileInfo"/> Objekt.</param>
        /// <returns>Eine <see cref="System.Text.Encoding"/>.</returns>
        public static System.Text.Encoding GetEncoding(this System.IO.FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                throw new ArgumentNullException(nameof(fileInfo));
            }

            var currentEncoding = Encoding.Default;

            try
            {
                try
                {
                    using (var fileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // This is a strict UTF-8 decoder that emits no BOM and throws on invalid
                        // bytes. If the first block the reader decodes contains invalid sequences,
                        // Read throws and the fallback below is used. Bytes beyond that first
                        // block are not checked.
                        using (var streamReader = new StreamReader(fileStream, new UTF8Encoding(false, true)))
                        {
                            streamReader.Read();
                            currentEncoding = Encoding.UTF8;
                            streamReader.Close();
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure of the strict read lands here, including the file being
                    // unreadable, and the file is opened again.
                    using (var fileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // With BOM detection on, CurrentEncoding after Read reports the encoding
                        // named by a byte order mark; without one, it stays Encoding.Default.
                        using (var streamReader = new StreamReader(fileStream, Encoding.Default, true))
                        {
                            streamReader.Read();
                            currentEncoding = streamReader.CurrentEncoding;
                            streamReader.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the fallback read fails too; the original error is kept as the
                // inner exception.
                throw new InvalidOperationException("Das Encoding Format für die Datei '" + fileInfo.FullName + "' konnte nicht ermittelt werden.", ex);
            }

            return currentEncoding;
        }
    }
}
