/*
 * Builds NLog configurations in code from the NLogSettings section and the Microsoft logging
 * levels. Both builders first bind the settings and then call CreateNLogConfig, which sets NLog's
 * global exception flags, registers the custom layout renderers and expands the logDirectory and
 * logfileSuffix variables inside the file-name settings. Targets are created only after that,
 * because they read the expanded names. Each target sits in a blocking async wrapper, and each
 * rule ties a level range and a logger-name pattern to one target.
 */
using System;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;
using NLog;
using NLog.LayoutRenderers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using sytevel.Common.Logging.Extensions;
using sytevel.Common.Logging.Renderer;
using sytevel.Common.Logging.Settings;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace sytevel.Common.Logging.Factories
{
  public static class NLogConfigurationFactory
  {
    internal static LoggingConfiguration CreateConsoleConfiguration(IConfiguration configuration)
    {
      var settings = GetNLogSettings(configuration);

      var nlogConfiguration = CreateNLogConfig(settings);
      // Default falls back to Information and Console to None, which here means unset, so the
      // console inherits the default level. Example: Default=Warning with no Console key gives a
      // Warn-to-Fatal console rule.
      var defaultLogLevel = configuration.GetValue("Logging:LogLevel:Default", LogLevel.Information);
      var consoleLogLevel = configuration.GetValue("Logging:LogLevel:Console", LogLevel.None);
      if (consoleLogLevel == LogLevel.None)
      {
        consoleLogLevel = defaultLogLevel;
      }
      var minLevel = ConvertToNLogLogLevel(consoleLogLevel);

      var consoleTarget = CreateConsoleTarget(settings);
      nlogConfiguration.AddTarget(consoleTarget);
      nlogConfiguration.AddRule(minLevel, NLog.LogLevel.Fatal, consoleTarget, "*");

      return nlogConfiguration;
    }

    internal static LoggingConfiguration CreateDefaultConfiguration(IConfiguration configuration)
    {
      var settings = GetNLogSettings(configuration);

      var nlogConfiguration = CreateNLogConfig(settings);
      var defaultLogLevel = configuration.GetValue("Logging:LogLevel:Default", LogLevel.Information);
      var consoleLogLevel = configuration.GetValue("Logging:LogLevel:Console", LogLevel.None);
      if (consoleLogLevel == LogLevel.None)
      {
        consoleLogLevel = defaultLogLevel;
      }
      var minDefaultLevel = ConvertToNLogLogLevel(defaultLogLevel);
      var minConsoleLevel = ConvertToNLogLogLevel(consoleLogLevel);

      var xpoTraceFileTarget = CreateXpoTraceFileTarget(settings);
      nlogConfiguration.AddTarget(xpoTraceFileTarget);
      // Rules are matched in the order they are added, and final=true stops processing after this
      // one matches. So events from the "xpo" logger at Debug or above go only to the XPO trace
      // file and never reach the console or main log rules.
      nlogConfiguration.AddRule(NLog.LogLevel.Debug, NLog.LogLevel.Fatal, xpoTraceFileTarget, "xpo", true);

      var consoleTarget = CreateConsoleTarget(settings);
      nlogConfiguration.AddTarget(consoleTarget);
      nlogConfiguration.AddRule(minConsoleLevel, NLog.LogLevel.Fatal, consoleTarget, "*");

      // A default level of Trace switches the file to TraceLayout, which adds the call site and
      // the user id.
      var logFileTarget = CreateLogFileTarget(settings, defaultLogLevel);
      nlogConfiguration.AddTarget(logFileTarget);
      nlogConfiguration.AddRule(minDefaultLevel, NLog.LogLevel.Fatal, logFileTarget, "*");

      return nlogConfiguration;
    }

    private static LoggingConfiguration CreateNLogConfig(NLogSettings settings)
    {
      // These flags are process-wide on NLog's LogManager, so after any build here, configuration
      // and logging errors throw instead of being swallowed.
      NLog.LogManager.ThrowConfigExceptions = true;
      NLog.LogManager.ThrowExceptions = true;

      // Registration must come before the targets parse layout text that uses ${ClientMachineName}
      // and similar renderers.
      RegisterCustomLayoutRenderers();

      var configuration = new LoggingConfiguration();
      configuration.Variables.Add("logDirectory", settings.LogDirectory);
      configuration.Variables.Add("logfileSuffix", settings.LogFileSuffix);

      // This rewrites the passed settings object in place, and the target builders then read these
      // names from it. Example with defaults: LogFileName becomes
      // "./logs/${processname}_${ClientMachineName}.log", and NLog renders the remaining tokens
      // when it writes.
      settings.LogFileName = ExpandSimpleVariables(configuration, settings.LogFileName);
      settings.LogFileArchiveName = ExpandSimpleVariables(configuration, settings.LogFileArchiveName);
      settings.XpoTraceFileName = ExpandSimpleVariables(configuration, settings.XpoTraceFileName);
      settings.XpoTraceFileArchiveName = ExpandSimpleVariables(configuration, settings.XpoTraceFileArchiveName);

      return configuration;
    }

    /// <summary>
    /// Does a plain text substitution, ignoring case, of each ${name} variable with its raw layout
    /// text, with no nested rendering. The input must not be null, because Replace is called on it.
    /// </summary>
    private static string ExpandSimpleVariables(this LoggingConfiguration loggingConfiguration, string input)
    {
      string result = input;
      foreach (var variable in loggingConfiguration.Variables)
      {
        var layout = (SimpleLayout)variable.Value;
        if (layout != null)
        {
          result = result.Replace("${" + variable.Key + "}", layout.OriginalText,
            StringComparison.OrdinalIgnoreCase);
        }
      }

      return result;
    }

    /// <summary>
    /// Critical maps to Fatal; None and any unlisted value map to Off.
    /// </summary>
    private static NLog.LogLevel ConvertToNLogLogLevel(LogLevel logLevel)
    {
      switch (logLevel)
      {
        case LogLevel.Trace:
          return NLog.LogLevel.Trace;
        case LogLevel.Debug:
          return NLog.LogLevel.Debug;
        case LogLevel.Information:
          return NLog.LogLevel.Info;
        case LogLevel.Warning:
          return NLog.LogLevel.Warn;
        case LogLevel.Error:
          return NLog.LogLevel.Error;
        case LogLevel.Critical:
          return NLog.LogLevel.Fatal;
        default:
          return NLog.LogLevel.Off;
      }
    }

    private static Target CreateConsoleTarget(NLogSettings settings)
    {
      // Block makes the logging thread wait when the async queue is full instead of dropping
      // events.
      return new AsyncTargetWrapper
      {
        Name = "asyncConsole",
        OverflowAction = AsyncTargetWrapperOverflowAction.Block,
        WrappedTarget = new ColoredConsoleTarget
        {
          Name = "console",
          Layout = settings.ConsoleLayout
        }
      };
    }

    /// <summary>
    /// The file rolls over by size only: above LogFileSize bytes it moves to ArchiveFileName with
    /// {#} replaced by a rising sequence number, keeping at most MaxArchiveFiles archives. The
    /// logLevel argument only picks the layout.
    /// </summary>
    private static Target CreateLogFileTarget(NLogSettings settings, LogLevel logLevel)
    {
      return new AsyncTargetWrapper
      {
        Name = "asyncLogFile",
        OverflowAction = AsyncTargetWrapperOverflowAction.Block,
        WrappedTarget = new FileTarget
        {
          Name = "logFile",
          FileName = settings.LogFileName,
          ArchiveFileName = settings.LogFileArchiveName,
          ArchiveNumbering = ArchiveNumberingMode.Sequence,
          ArchiveEvery = FileArchivePeriod.None,
          ArchiveAboveSize = settings.LogFileSize,
          MaxArchiveFiles = settings.MaxArchiveFiles,
          Layout = logLevel == LogLevel.Trace ? settings.TraceLayout : settings.DefaultLayout
        }
      };
    }

    /// <summary>
    /// Uses the same size and archive-count limits as the main log file, with its own file names
    /// and always DefaultLayout.
    /// </summary>
    private static Target CreateXpoTraceFileTarget(NLogSettings settings)
    {
      return new AsyncTargetWrapper
      {
        Name = "asyncXpoTraceFile",
        OverflowAction = AsyncTargetWrapperOverflowAction.Block,
        WrappedTarget = new FileTarget
        {
          Name = "xpoTraceFile",
          FileName = settings.XpoTraceFileName,
          ArchiveFileName = settings.XpoTraceFileArchiveName,
          ArchiveNumbering = ArchiveNumberingMode.Sequence,
          ArchiveEvery = FileArchivePeriod.None,
          ArchiveAboveSize = settings.LogFileSize,
          MaxArchiveFiles = settings.MaxArchiveFiles,
          Layout = settings.DefaultLayout
        }
      };
    }

    /// <summary>
    /// The names must match the ${...} tokens in the NLogSettings layouts. Registration goes to
    /// NLog's global setup and is repeated on every build.
    /// </summary>
    private static void RegisterCustomLayoutRenderers()
    {
      NLog.LogManager.Setup().SetupExtensions((builder) =>
      {
        builder.RegisterLayoutRenderer<ClientMachineNameLayoutRenderer>("ClientMachineName");
        builder.RegisterLayoutRenderer<ClientSessionIDLayoutRenderer>("ClientSessionID");
        builder.RegisterLayoutRenderer<LogFileSuffixLayoutRenderer>("LogFileSuffix");
        builder.RegisterLayoutRenderer<ContextUserNameLayoutRenderer>("ContextUserName");
        builder.RegisterLayoutRenderer<ContextUserIdLayoutRenderer>("ContextUserId");
      });
    }

    /// <summary>
    /// Keys missing from the section keep the property defaults, so a missing section gives all
    /// defaults.
    /// </summary>
    internal static NLogSettings GetNLogSettings(IConfiguration configuration)
    {
      var result = new NLogSettings();
      configuration.GetSection("NLogSettings").Bind(result);

      return result;
    }
    
  }
}
