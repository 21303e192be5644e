using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using sytevel.Common.Logging.Abstractions;

namespace sytevel.Common.Logging
{
    /// <summary>
    /// Logging entry.
    /// </summary>
    public static class LogManager
    {
        private static ILoggerFactory? _loggerFactory;
        /// <summary>
        /// Falls back to NullLoggerFactory until a factory is assigned. Loggers created before that
        /// point discard their output, and they keep discarding it after a factory is set.
        /// </summary>
        internal static ILoggerFactory LoggerFactory { get => _loggerFactory ?? NullLoggerFactory.Instance; set => _loggerFactory = value; }

        /// <summary>
        /// Creates a new <see cref="Microsoft.Extensions.Logging.ILogger"/> instance using the full name of the given structure.
        /// </summary>
        /// <param name="categoryName">The name of class that is associated with the logger.</param>
        /// <returns>A logger instance mapping to the full name of the given structure.</returns>
        public static ILogger CreateLogger(string categoryName) => LoggerFactory.CreateLogger(categoryName);

        /// <summary>
        /// Creates a new <see cref="Microsoft.Extensions.Logging.ILogger{TCategoryName}"/> instance using the full name of the given structure.
        /// </summary>
        /// <typeparam name="TCategoryName">The type whose name is used for the logger category name.</typeparam>
        /// <returns>A logger instance mapping to the full name of the type, TCategoryName.</returns>
        public static ILogger<TCategoryName> CreateLogger<TCategoryName>() => LoggerFactory.CreateLogger<TCategoryName>();

        /// <summary>
        /// Shutdown the logger configuration.
        /// </summary>
        public static void Shutdown()
        {
            // Logged before NLog shuts down, so the message can still reach the targets. Logging
            // through NLog after shutdown is not expected to produce output.
            CreateLogger("LogManager").LogDebug("Shutdown LogManager");
            NLog.LogManager.Shutdown();
        }
    }
}
