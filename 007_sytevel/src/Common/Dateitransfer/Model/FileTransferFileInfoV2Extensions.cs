/*
 * Derives display and storage values from a FileTransferFileInfoV2 by reading only SourceFileName,
 * plus Identity for the destination name. Every method except GetDestinationFileName returns an
 * empty string when SourceFileName is null or empty. A null argument throws
 * NullReferenceException.
 */
using sytevel.Common.Extensions;
using System;
using System.IO;

namespace sytevel.Common.Dateitransfer.Model
{
    [Obsolete("Use FileTransferFileInfoV3 instead.")]
    public static class FileTransferFileInfoV2Extensions
    {

        public static string GetCaption(this FileTransferFileInfoV2 fileTransferInfo)
        {
            if (!string.IsNullOrEmpty(fileTransferInfo.SourceFileName))
            {
                // Only the last extension is removed, for example C:\in\scan.tar.gz gives
                // scan.tar.
                return Path.GetFileNameWithoutExtension(fileTransferInfo.SourceFileName);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns a non-empty value only when the name without extension contains a hyphen and the
        /// text SubstringBefore returns for it is non-empty and passes IsNumeric; any other name
        /// gives an empty string.
        /// </summary>
        public static string GetPatientUserKey(this FileTransferFileInfoV2 fileTransferInfo)
        {
            string patienId = string.Empty;

            if (!string.IsNullOrEmpty(fileTransferInfo.SourceFileName))
            {
                string fileName = Path.GetFileNameWithoutExtension(fileTransferInfo.SourceFileName);
                if (fileName.Contains("-", StringComparison.OrdinalIgnoreCase))
                {
                    string patientId = fileName.SubstringBefore("-", StringComparison.OrdinalIgnoreCase);
                    if (!string.IsNullOrEmpty(patientId) && patientId.IsNumeric())
                    {
                        patienId = patientId;
                    }
                }
            }

            return patienId;
        }

        public static string GetFileName(this FileTransferFileInfoV2 fileTransferInfo)
        {
            if (!string.IsNullOrEmpty(fileTransferInfo.SourceFileName))
            {
                return Path.GetFileName(fileTransferInfo.SourceFileName);
            }

            return string.Empty;
        }

        public static string GetExtension(this FileTransferFileInfoV2 fileTransferInfo)
        {
            if (!string.IsNullOrEmpty(fileTransferInfo.SourceFileName))
            {
                return Path.GetExtension(fileTransferInfo.SourceFileName);
            }

            return string.Empty;
        }

        public static string GetDestinationFileName(this FileTransferFileInfoV2 fileTransferInfo)
        {
            // A source name report.pdf gives Identity followed by .pdf. Without a source name the
            // result is the bare Identity, because GetExtension then returns an empty string.
            return $"{fileTransferInfo.Identity}{fileTransferInfo.GetExtension()}";
        }
    }
}
