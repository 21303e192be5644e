// Stands in for the Windows drive mappings (network drives and local drive substitutes) that the cloud account
// connects its application and data folders with. Machines without drive letters keep the mappings of this
// process in a table; a mapped letter is then only known to this helper, not to the file system.
using System;
using System.Collections.Generic;
using System.IO;

namespace sytevel.Common.Core.Win32
{
    public static class DriveHelper
    {
        private static readonly Dictionary<string, string> networkDrives = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, string> localDrives = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private static string Letter(string path)
        {
            return string.IsNullOrEmpty(path) || path.Length < 2 ? string.Empty : path.Substring(0, 2);
        }

        /// <summary>
        /// True for a UNC path or a path on a letter mapped to a share.
        /// </summary>
        public static bool IsPathNetworkDrive(string path)
        {
            return !string.IsNullOrEmpty(path) && (path.StartsWith(@"\\") || networkDrives.ContainsKey(Letter(path)));
        }

        /// <summary>
        /// The path with its mapped letter replaced by the share, e.g. "R:\A" with R: on \\srv\app gives \\srv\app\A.
        /// </summary>
        public static string GetUNCPath(string path)
        {
            return networkDrives.TryGetValue(Letter(path), out string share) ? Path.Combine(share, path.Substring(2).TrimStart('\\')) : path;
        }

        public static void MapNetworkDrive(string driveLetter, string uncPath)
        {
            networkDrives[Letter(driveLetter)] = uncPath;
        }

        public static void DisconnectNetworkDrive(string driveLetter, bool forceDisconnect)
        {
            networkDrives.Remove(Letter(driveLetter));
        }

        /// <summary>
        /// The folder a local drive letter stands for, or empty.
        /// </summary>
        public static string GetDriveMapping(string driveLetter)
        {
            return localDrives.TryGetValue(Letter(driveLetter), out string path) ? path : string.Empty;
        }

        public static void MapDrive(string driveLetter, string path)
        {
            localDrives[Letter(driveLetter)] = path;
        }

        public static void DisconnectDrive(string driveLetter)
        {
            localDrives.Remove(Letter(driveLetter));
        }
    }
}
