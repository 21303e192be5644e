using System;
using CommandLine;
using sytevel.Common.Core.CommandLineParser.Model;
using Xunit;

namespace sytevel.Tests.CommonCore
{
    public class CommandLineTests
    {
        [Verb("Import", HelpText = "Importiert eine Datei.")]
        public class ImportOptions : CommandOptions
        {
            [Option('f', "file", Required = true, HelpText = "Zu importierende Datei")]
            public string File { get; set; }

            public string Imported { get; private set; }

            public override void Execute() => Imported = File;
        }

        [Verb("Launch")]
        public class LaunchOptions : CommandOptions<string>
        {
            [Option('r', "register", Required = false, HelpText = "Registriernummer")]
            public string Register { get; set; }

            public override string Execute() => "Client_" + Register;
        }

        public class ToolOptions : VerbOptions
        {
            public ToolOptions() : base("Werkzeug")
            {
                CommandOptionTypes = new[] { typeof(ImportOptions), typeof(LaunchOptions) };
            }
        }

        public class SimpleOptions : OptionsBase
        {
            public SimpleOptions() : base("Werkzeug")
            {
            }

            [Option('p', "port", Required = false, HelpText = "Port")]
            public int Port { get; set; }

            [Option('k', "kind", Required = false)]
            public DayOfWeek Kind { get; set; }

            [Option('d', "date", Required = false, HelpText = "Datum (dd.MM.yyyy)")]
            public DateTime? Date { get; set; }
        }

        [Fact]
        public void Verbs_parse_without_regard_to_case_and_run()
        {
            var tool = new ToolOptions();

            Assert.True(tool.ParseArguments(new[] { "IMPORT", "-F", "daten.csv" }, out CommandOptions command));
            Assert.Equal("Import", ((ICommandOptions)command).CommandVerb);
            command.Execute();
            Assert.Equal("daten.csv", ((ImportOptions)command).Imported);

            var usage = tool.GetUsage();
            Assert.Contains("<Werkzeug>", usage);
            Assert.Contains("  -f, --file  (Zu importierende Datei)", usage);
            Assert.DoesNotContain("Launch", usage);

            Assert.True(new ToolOptions().ParseArguments(new[] { "launch", "-r", "01234" }, out CommandOptions<string> launch));
            Assert.Equal("Client_01234", launch.Execute());
        }

        [Theory]
        [InlineData("import -?")]
        [InlineData("import")]
        [InlineData("export -f x")]
        public void Help_switch_or_bad_arguments_do_not_parse(string arguments)
        {
            Assert.False(new ToolOptions().ParseArguments(arguments.Split(' '), out CommandOptions _));
        }

        [Fact]
        public void Options_parse_and_list_in_usage()
        {
            var options = new SimpleOptions();

            Assert.True(options.ParseArguments(new[] { "--PORT", "8080" }, out SimpleOptions parsed));
            Assert.Equal(8080, parsed.Port);
            Assert.Contains("  [-p, --port  (Port)]", options.GetUsage());
            Assert.False(options.ParseArguments(new[] { "-?" }, out parsed));
        }

        [Fact]
        public void Enum_values_ignore_case_and_dates_follow_the_current_culture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.True(new SimpleOptions().ParseArguments(new[] { "-k", "FRIDAY", "-d", "31.12.2023" }, out SimpleOptions parsed));
                Assert.Equal(DayOfWeek.Friday, parsed.Kind);
                Assert.Equal(new DateTime(2023, 12, 31), parsed.Date);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
