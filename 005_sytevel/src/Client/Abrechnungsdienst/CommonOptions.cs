/*
 * Abstract base for the client's command options that adds the shared -e/--endpoint option, which
 * selects the service endpoint and falls back to abr01 when omitted.
 */
using CommandLine;
using NLog;

using sytevel.Common.Core.CommandLineParser.Model;

namespace sytevel.Client.Abrechnungsdienst
{
    public abstract class CommonOptions : CommandOptions
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        [Option(shortName: 'e',
                longName: "endpoint",
                Required = false,
                Default = "abr01",
                HelpText = "Endpunkt (AbrechnungsdienstService)")]
        public string Endpoint { get; set; }

        protected CommonOptions()
        {
        }
    }
}
