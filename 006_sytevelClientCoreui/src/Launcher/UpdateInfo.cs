using System;

namespace sytevel.Client.Core.ui.Launcher
{
    /// <summary>
    /// The update published for a program (XML read from the update address): product, version,
    /// installer download address and arguments, and whether the update is required.
    /// </summary>
    public class UpdateInfo
    {
        public string ProductName { get; set; }

        public string Version { get; set; }

        public bool Required { get; set; }

        public string DownloadUrl { get; set; }

        public string ExecuteArguments { get; set; }

        /// <summary>
        /// True when this update is newer than the given version, e.g. "2.1.0" over "2.0.9".
        /// </summary>
        public bool IsUpdateOf(string currentVersion)
        {
            return System.Version.Parse(Version) > System.Version.Parse(currentVersion);
        }
    }
}
