/*
 * Renders the client machine name, with "#sessionId" appended in Remote Desktop sessions, for
 * ${LogFileSuffix}; it writes nothing on non-Windows platforms.
 */
using System;
using NLog;
using NLog.LayoutRenderers;
using System.Text;
using sytevel.Common.Logging.RemoteDesktopServices;

namespace sytevel.Common.Logging.Renderer
{
  [LayoutRenderer("LogFileSuffix")]
  public class LogFileSuffixLayoutRenderer : LayoutRenderer
  {
    protected override void Append(StringBuilder builder, LogEventInfo logEvent)
    {
      if (Environment.OSVersion.Platform != PlatformID.Win32NT)
      {
        return;
      }
      builder?.Append(RemoteDesktopServicesHelper.GetClientMachineName(true));
    }
  }
}
