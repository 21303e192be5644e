using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace sytevel.Client.Core.ui.Win32
{
    /// <summary>
    /// Brings an already open browser window showing the given location to the front, so a
    /// second login page is not opened: the first window of the browser process whose title
    /// contains the location name (Windows hosts; elsewhere no browser window has a title and
    /// nothing is activated).
    /// </summary>
    public static class IEHelper
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int command);

        private const int SW_RESTORE = 9;

        public static bool EdgeActivateTabByLocationName(string locationName, string processName)
        {
            return ActivateWindow(processName, locationName);
        }

        public static bool IEActivateTabByLocationName(string locationName)
        {
            return ActivateWindow("iexplore", locationName);
        }

        private static bool ActivateWindow(string processName, string locationName)
        {
            if (string.IsNullOrEmpty(locationName))
            {
                return false;
            }

            var process = Process.GetProcessesByName(processName)
                .FirstOrDefault(p => p.MainWindowHandle != IntPtr.Zero && (p.MainWindowTitle ?? string.Empty).IndexOf(locationName, StringComparison.OrdinalIgnoreCase) >= 0);
            if (process == null)
            {
                return false;
            }

            ShowWindow(process.MainWindowHandle, SW_RESTORE);
            return SetForegroundWindow(process.MainWindowHandle);
        }
    }
}
