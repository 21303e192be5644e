/*
 * Works out which client machine and Windows session a process serves, for log layouts and file
 * names. In a Remote Desktop session it asks the WTS API for the client name; otherwise it uses
 * the local machine name, optionally adding the session number.
 */
using sytevel.Common.Logging.Win32;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using static sytevel.Common.Logging.Win32.NativeMethods;

namespace sytevel.Common.Logging.RemoteDesktopServices
{
  internal static class RemoteDesktopServicesHelper
  {
    public static string GetClientMachineName(bool includeSessionId)
    {
      if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
      {
        return string.Empty;
      }

      string clientMachineName = string.Empty;
      if (IsRemoteSession())
      {
        clientMachineName = GetRemotedesktopClientMachineName();
      }

      // An empty name, meaning the WTS query failed or there is no remote session, or the name
      // "CONSOLE" falls back to the local machine name.
      if ((string.IsNullOrEmpty(clientMachineName) ||
        string.Equals(clientMachineName, "CONSOLE", StringComparison.OrdinalIgnoreCase)))
      {
        clientMachineName = Environment.MachineName;
      }

      // Example: client LAPTOP1 in session 2 gives "LAPTOP1#2"; local sessions never get the
      // suffix.
      if (includeSessionId && IsRemoteSession())
      {
        clientMachineName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}#{1}", clientMachineName,
          GetClientSessionID());
      }
      return clientMachineName;
    }

    public static bool IsRemoteDesktopSessionHost()
    {
      bool result = false;
      using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Terminal Server"))
      {
        // A missing key or value reads as 0 and gives false.
        if (registryKey != null && (int)registryKey.GetValue("TSAppCompat", 0) == 1)
        {
          result = true;
        }
      }
      return result;
    }

    public static bool IsRemoteSession()
    {
      return NativeMethods.GetSystemMetrics(NativeMethods.SystemMetric.SM_REMOTESESSION);
    }

    public static string GetClientUserName()
    {
      return Environment.UserName;
    }

    public static int GetClientSessionID()
    {
      return Process.GetCurrentProcess().SessionId;
    }

    private static string GetRemotedesktopClientMachineName()
    {
      IntPtr appServerNamePtr = IntPtr.Zero;
      string remoteMachineName = string.Empty;
      int strLen = 0;
      // -1 selects the current session; strLen comes back in bytes.
      if (WTSQuerySessionInformation(WTS_CURRENT_SERVER_HANDLE, -1, WTS_INFO_CLASS.WTSClientName,
        out appServerNamePtr, out strLen))
      {
        // The text is UTF-16, so the byte count is halved. The count includes the terminating
        // null, which is then cut: 8 bytes give "PC1\0", trimmed to "PC1". The buffer is freed
        // only after the string has been copied out of it.
        remoteMachineName = Marshal.PtrToStringUni(appServerNamePtr, strLen / 2);
        WTSFreeMemory(appServerNamePtr);
        if (remoteMachineName.LastIndexOf('\0') != -1)
        {
          remoteMachineName = remoteMachineName.Substring(0, remoteMachineName.Length - 1);
        }
      }
      return remoteMachineName;
    }
  }
}
