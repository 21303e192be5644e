using CommandLine;

namespace sytevel.Common.Core.CommandLineParser.Model
{
    /// <summary>
    /// Shared base so every command accepts the -? help switch.
    /// </summary>
    public abstract class CommandOptions
    {
        [Option('?', Default = false, Required = false, HelpText = "Zeigt diesen Hilfetext an.")]
        public bool Help { get; set; }
    }
    /// <summary>
    /// The type parameter is not used within this class.
    /// </summary>
    public abstract class CommandOptions<TResult> : CommandOptions
    {
    }
}
