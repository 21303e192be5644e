using System;
using NLog;

using sytevel.Common.Core.CommandLineParser.Model;

namespace sytevel.Client.Abrechnungsdienst
{
    /// <summary>
    /// Start of the client: parses the verb and its options, runs it and ends with 0, or 1 on a parse
    /// error (after the usage text) or an exception.
    /// </summary>
    public static class Program
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static int Main(string[] args)
        {
            var options = new ClientOptions();
            if (!options.ParseArguments(args, out CommandOptions command))
            {
                Console.WriteLine(options.GetUsage());
                return 1;
            }

            try
            {
                command.Execute();
                return 0;
            }
            catch (Exception error)
            {
                logger.Error(error, "{0}: {1}", command.CommandVerb, error.Message);
                return 1;
            }
        }
    }
}
