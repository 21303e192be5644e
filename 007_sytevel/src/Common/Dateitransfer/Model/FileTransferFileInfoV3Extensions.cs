/*
 * Reads the source file name of a FileTransferFileInfoV3 to produce a caption, a numeric key from
 * the name prefix, the bare file name, the extension, and a storage name built from Identity. The
 * first four return an empty string when SourceFileName is null or empty, and a null argument
 * throws NullReferenceException.
 */
using sytevel.Common.Extensions;
using System;
using System.IO;

namespace sytevel.Common.Dateitransfer.Model
{
    public static class FileTransferFileInfoV3Extensions
    {

        public static string GetCaption(this FileTransferFileInfoV3 fileTransferInfo)
        {
            if (!string.IsNullOrEmpty(fileTransferInfo.SourceFileName))
            {
                return Path.GetFileNameWithoutExtension(fileTransferInfo.SourceFileName);
            }

            return string.Empty;
        }

        public static string GetPatientUserKey(this FileTransferFileInfoV3 fileTransferInfo)
        {
            string patienId = string.Empty;

            if (!string.IsNullOrEmpty(fileTransferInfo.SourceFileName))
            {
                // Folder and extension are dropped first, so a hyphen in a folder or after the
                // last dot plays no part; for example, a-b.c-d becomes a-b.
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

        public static string GetFileName(this FileTransferFileInfoV3 fileTransferInfo)
        {
            if (!string.IsNullOrEmpty(fileTransferInfo.SourceFileName))
            {
                return Path.GetFileName(fileTransferInfo.SourceFileName);
            }

            return string.Empty;
        }

        public static string GetExtension(this FileTransferFileInfoV3 fileTransferInfo)
        {
            if (!string.IsNullOrEmpty(fileTransferInfo.SourceFileName))
            {
                // Path.GetExtension keeps the leading dot, for example .pdf, so
                // GetDestinationFileName can append it directly to Identity.
                return Path.GetExtension(fileTransferInfo.SourceFileName);
            }

            return string.Empty;
        }

        public static string GetDestinationFileName(this FileTransferFileInfoV3 fileTransferInfo)
        {
            return $"{fileTransferInfo.Identity}{fileTransferInfo.GetExtension()}";
        }
    }
}
