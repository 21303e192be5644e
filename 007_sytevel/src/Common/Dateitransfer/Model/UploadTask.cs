/*
 * Checks a set of files picked for upload. The streams and names are parallel arrays matched by
 * position, and ParentUOID is the element the files are assigned to. GetFilesNotAllowed compares
 * each extension against FileTypeHelper.GetAllowedFileTypes, and GetFilesToLarge compares each
 * stream length with MaxFileSize. Both return the offending names one per line, or an empty string
 * when nothing fails. The static helpers pick a unit from the size limit and convert byte counts
 * into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using sytevel.Common.Dateitransfer.Model.FileTypes;

namespace sytevel.Common.Dateitransfer.Model
{
    public class UploadTask
    {
        public Stream[] SelectedFileStreams { get; private set; }

        public string[] SelectedFileNames { get; private set; }

        /// <summary>
        /// der UOID des Elternelements (Dokument, Patient, Termin), welchem die Datei zugewiesen werden soll
        /// </summary>
        public string ParentUOID { get; private set; }

        /// <summary>
        /// Limit in bytes; a file exactly this long still passes GetFilesToLarge, because the check
        /// is strictly greater than.
        /// </summary>
        public double MaxFileSize { get; private set; }

        /// <summary>
        /// The arrays are stored as given. SelectedFileNames needs at least as many entries as
        /// SelectedFileStreams, or both checks throw IndexOutOfRangeException.
        /// </summary>
        public UploadTask(string parentUOID, Stream[] selectedFileStreams, string[] selectedFileNames, double maxFileSize)
        {
            this.SelectedFileStreams = selectedFileStreams;
            this.SelectedFileNames = selectedFileNames;
            this.ParentUOID = parentUOID;
            this.MaxFileSize = maxFileSize;
        }

        public string GetFilesNotAllowed()
        {
            string files = string.Empty;
            try
            {
                List<string> filesNotAllowed = new List<string>();
                int i = 0;
                foreach (Stream _fileStream in this.SelectedFileStreams)
                {
                    // Only the name without folder is reported, while the extension is taken from
                    // the full entry.
                    string fileName = Path.GetFileName(this.SelectedFileNames[i]);
                    string extension = Path.GetExtension(this.SelectedFileNames[i]);
                    // The ";" on both sides forces a whole-extension match, so ".doc" does not pass
                    // through ".docx;". A file with no extension yields ";;" and is rejected.
                    if (!(";" + FileTypeHelper.GetAllowedFileTypes()).ToLower().Contains(";" + extension.ToLower() + ";"))
                    {
                        filesNotAllowed.Add(fileName);
                    }
                    i++;
                }
                string names = string.Empty;
                foreach(string name in filesNotAllowed)
                {
                    names = names + name + Environment.NewLine;
                }
                files = names;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return files;
        }

        public string GetFilesToLarge()
        {
            string files = string.Empty;
            try
            {
                double maxFileSize = this.MaxFileSize;
                List<string> filesToLarge = new List<string>();
                int i = 0;
                foreach (Stream _fileStream in this.SelectedFileStreams)
                {
                    // Reading Length needs a seekable stream; otherwise the NotSupportedException
                    // from the stream is rethrown.
                    if (_fileStream.Length > maxFileSize)
                    {
                        // The unit comes from the limit, not from the file. With a 5242880-byte
                        // limit (MB), a 6000000-byte file is shown as 5.7220458984375 MB,
                        // unrounded and with the current culture's decimal separator.
                        string fileSize = ConvertBytesToMeasuringUnit(_fileStream.Length, maxFileSize).ToString();
                        filesToLarge.Add(Path.GetFileName(this.SelectedFileNames[i])+" - (" + fileSize + " " + GetMeasuringUnit(maxFileSize) + ")");
                    }
                    i++;
                }
                string names = string.Empty;
                foreach (string name in filesToLarge)
                {
                    names = names + name + Environment.NewLine;
                }
                files = names;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return files;
        }

        public static string GetMeasuringUnit(double bytes)
        {
            string measuringUnit;
            // Thresholds are binary: below 1024 gives Bytes, below 1048576 gives KB, and anything
            // larger gives MB. So 1023 gives Bytes, 1024 gives KB and 1048576 gives MB, and
            // negative values give Bytes.
            if (bytes / 1024 < 1)
            {
                measuringUnit = "Bytes";
            }
            else if (bytes / 1024 / 1024 < 1)
            {
                measuringUnit = "KB";
            }
            else
            {
                measuringUnit = "MB";
            }
            return measuringUnit;
        }

        public static double ConvertBytesToMeasuringUnit(double bytes, double fileSize)
        {
            // Converts bytes into the unit that GetMeasuringUnit picks for fileSize, so a caller
            // passing the limit gets the file size in the limit's unit.
            if (GetMeasuringUnit(fileSize) == "Bytes")
            {
                return bytes;
            }
            else if (GetMeasuringUnit(fileSize) == "KB")
            {
                return ConvertBytesToKiloBytes(bytes);
            }
            else
            {
                return ConvertBytesToMegaBytes(bytes);
            }
        }

        public static double ConvertBytesToKiloBytes(double bytes)
        {
            return bytes / 1024;
        }

        public static double ConvertBytesToMegaBytes(double bytes)
        {
            return bytes / 1024 / 1024;
        }

    }
}
