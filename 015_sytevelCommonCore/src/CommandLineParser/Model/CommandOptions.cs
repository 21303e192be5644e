using System.Reflection;
using CommandLine;

namespace sytevel.Common.Core.CommandLineParser.Model
{
    /// <summary>
    /// Names the verb a parsed command was given with.
    /// </summary>
    public interface ICommandOptions
    {
        string CommandVerb { get; }
    }

    /// <summary>
    /// Shared base so every command accepts the -? help switch.
    /// </summary>
    public abstract class CommandOptions : ICommandOptions
    {
        [Option('?', Default = false, Required = false, HelpText = "Zeigt diesen Hilfetext an.")]
        public bool Help { get; set; }

        /// <summary>
        /// The name in the [Verb] attribute of the runtime type; null for a type without one.
        /// </summary>
        public string CommandVerb
        {
            get { return GetType().GetCustomAttribute<VerbAttribute>(true)?.Name; }
        }

        /// <summary>
        /// Runs the command. Verbs without a result override this one; verbs that return a result
        /// derive from CommandOptions&lt;TResult&gt; instead.
        /// </summary>
        public virtual void Execute()
        {
        }
    }
    /// <summary>
    /// Base of verbs whose Execute returns a result.
    /// </summary>
    public abstract class CommandOptions<TResult> : CommandOptions
    {
        public new abstract TResult Execute();
    }
}
