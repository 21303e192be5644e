using System;

namespace sytevel.Common.Core.Win32
{
    public static class EnvironmentHelper
    {
        /// <summary>
        /// Describes the operating system (version and bitness) in at most 100 characters, the size of the
        /// column that stores it.
        /// </summary>
        public static string GetOSFullInfo()
        {
            string info = $"{Environment.OSVersion.VersionString} ({(Environment.Is64BitOperatingSystem ? 64 : 32)}-Bit)";
            return info.Length > 100 ? info.Substring(0, 100) : info;
        }
    }
}
