using NLog;
using NLog.Targets;
using System;
using System.IO;

namespace sytevel.Common.Core.Extensions
{
    public static class NLogExtensions
    {
        #region --- Extension Methods ---

        /// <summary>
        /// Changes the target file.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="targetFileName">Name of the target file.</param>
        public static void ChangeTargetFile(this Logger logger, String targetFileName)
        {
            // The file target must be named exactly like the logger. A target with that name that
            // is not a FileTarget makes the cast throw. When no target matches, nothing changes
            // apart from the reconfiguration. A null LogManager.Configuration throws.
            FileTarget target = (FileTarget)LogManager.Configuration.FindTargetByName(logger.Name);
            if (target != null)
            {
                target.FileName = targetFileName;
            }

            // Reconfiguring makes loggers that already exist write to the new file name.
            LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Changes the target file.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="logDirectory">The log directory.</param>
        /// <param name="targetFileName">Name of the target file.</param>
        public static void ChangeTargetFile(this Logger logger, String logDirectory, String targetFileName)
        {
            // The directory is created first, so the first write to the new path does not fail for
            // a missing folder.
            if (!Directory.Exists(logDirectory))
                Directory.CreateDirectory(logDirectory);

            FileTarget target = (FileTarget)LogManager.Configuration.FindTargetByName(logger.Name);
            if (target != null)
            {
                target.FileName = Path.Combine(logDirectory, targetFileName);
            }

            LogManager.ReconfigExistingLoggers();
        }

        #endregion
    }
}
