using System;
using System.IO;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using sytevel.Common.Core;
using sytevel.Common.Core.Exceptions;
using Xunit;

namespace sytevel.Tests.CommonCore
{
    using Logging = sytevel.Common.Core.Logging;

    public class LoggingAndExceptionTests
    {
        [Fact]
        public void Logging_facade_formats_and_maps_severities_onto_nlog()
        {
            var target = new MemoryTarget { Layout = "${level}|${message}" };
            var configuration = new LoggingConfiguration();
            configuration.AddRuleForAllLevels(target);
            LogManager.Configuration = configuration;

            Logging.Write("Import {0} von {1}", LoggingSeverity.Success, 3, 4);
            Logging.Write("Achtung 15", LoggingSeverity.Warning);
            Logging.Write("Details 15", LoggingSeverity.Verbose);
            Logging.Write("Datensatz 15", LoggingSeverity.Data);
            Logging.Write("nichts 15", LoggingSeverity.None);

            var logs = target.Logs.ToList();
            Assert.Contains("Info|Import 3 von 4", logs);
            Assert.Contains("Warn|Achtung 15", logs);
            Assert.Contains("Trace|Details 15", logs);
            Assert.Contains("Debug|Datensatz 15", logs);
            Assert.DoesNotContain(logs, line => line.EndsWith("nichts 15"));
        }

        [Fact]
        public void File_logging_takes_the_next_free_log_name()
        {
            var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                Assert.Equal(Path.Combine(directory, "APP00005.LOG"), FileLogging.GetLogFileName(directory, "APP"));

                File.WriteAllText(Path.Combine(directory, "APP00009.LOG"), string.Empty);
                var fileName = FileLogging.GetLogFileName(directory, "APP");
                Assert.Equal(Path.Combine(directory, "APP00010.LOG"), fileName);

                var log = new FileLogging(fileName);
                log.Write("erste Zeile");
                log.Write("zweite Zeile", LoggingSeverity.Debug);

                var lines = File.ReadAllLines(fileName);
                Assert.Equal(2, lines.Length);
                Assert.EndsWith(" zweite Zeile", lines[1]);
                Assert.Equal(Path.Combine(directory, "APP00011.LOG"), FileLogging.GetLogFileName(directory, "APP"));
                Assert.Throws<ArgumentException>(() => FileLogging.GetLogFileName(directory, "PREFIX"));
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void Guards_throw_with_formatted_text_and_the_callers_stack()
        {
            var exception = Assert.Throws<ArgumentException>(() => ExceptionFactory.ThrowIfArgument(true, "menge", "Die Menge {0} ist zu groß.", 12));

            Assert.StartsWith("Die Menge 12 ist zu groß.", exception.Message);
            Assert.Equal("menge", exception.ParamName);
            Assert.Contains(nameof(Guards_throw_with_formatted_text_and_the_callers_stack), (string)exception.Data["STACK"]);
            Assert.DoesNotContain("ExceptionFactory", (string)exception.Data["STACK"]);

            ExceptionFactory.ThrowIf(false, "nie");
            Assert.Throws<InvalidOperationException>(() => ExceptionFactory.ThrowIf(true, "Fehler {0}", "x"));
        }

        [Theory]
        [InlineData("Speichern fehlgeschlagen <TZ 4711> bitte <x>erneut versuchen", "Speichern fehlgeschlagen  bitte erneut versuchen")]
        [InlineData("a<b>c", "ac")]
        [InlineData("ohne Marken > hier", "ohne Marken > hier")]
        public void TZalravia_error_text_drops_markup(string errorInfo, string expected)
        {
            var exception = new TZalraviaException(errorInfo);

            Assert.Equal(expected, exception.Message);
            Assert.Equal(errorInfo, exception.Details);
            Assert.Equal(1000, exception.ErrorCode);
        }
    }
}
