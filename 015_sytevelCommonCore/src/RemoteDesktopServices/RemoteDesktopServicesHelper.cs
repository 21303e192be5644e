// Stands in for the Windows Remote Desktop Services session queries (terminal server role, client machine name
// and session of the current session). Outside a Windows session host the current session is the local one:
// its client is this machine and it is not a session host.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace sytevel.Common.Core.RemoteDesktopServices
{
    public static class RemoteDesktopServicesHelper
    {
        /// <summary>
        /// True on a Windows server with the Remote Desktop session host role (application compatibility on).
        /// </summary>
        public static bool IsRemoteDesktopSessionHost()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return false;
            }

            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Terminal Server"))
            {
                return registryKey != null && (int)registryKey.GetValue("TSAppCompat", 0) == 1;
            }
        }

        /// <summary>
        /// Name of the machine the session's user works at; with includeSessionId "NAME#session".
        /// </summary>
        public static string GetClientMachineName(bool includeSessionId = false)
        {
            string clientMachineName = Environment.MachineName;

            return includeSessionId ? $"{clientMachineName}#{GetClientSessionID()}" : clientMachineName;
        }

        public static int GetClientSessionID()
        {
            return Process.GetCurrentProcess().SessionId;
        }
    }
}
