using System;
using System.IO;

namespace TWLogging
{
    public enum LogLevel
    {
        INFO
    }

    /// <summary>
    /// Plain text log of the scan engine, TWLog.txt in the profile folder. Logging must never stop
    /// a scan, so a failed write is ignored.
    /// </summary>
    public class TWLog
    {
        public static readonly TWLog Instance = new TWLog();

        private readonly object _lock = new object();

        public void Debug(string message, LogLevel level, bool write)
        {
            if (!write) return;
            try
            {
                lock (_lock)
                {
                    File.AppendAllText(TwainConsoleDemo.Functions.profilelocation("") + "TWLog.txt",
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
