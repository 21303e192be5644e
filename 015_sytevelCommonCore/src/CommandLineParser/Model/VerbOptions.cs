/*
 * Parses verb-style command lines, where each verb is its own options class listed in
 * CommandOptionTypes, which a derived class must fill before parsing. Either ParseArguments
 * overload casts the parsed object to CommandOptions or the requested subtype and remembers its
 * verb in _invokedVerb. It returns true unless Help is set. GetUsage then prints the shared
 * heading followed by the options of that verb only, or of every verb when none was recorded.
 */
using System;
using System.Reflection;
using CommandLine;
using CommandLine.Text;

namespace sytevel.Common.Core.CommandLineParser.Model
{
    public abstract class VerbOptions : OptionsBase
    {
        /// <summary>
        /// Set only by a successful parse and never cleared, so a failed parse keeps the verb from
        /// any earlier successful call.
        /// </summary>
        private string _invokedVerb;

        public VerbOptions(string productName)
            : base(productName)
        {
            this._invokedVerb = null;
        }

        public Type[] CommandOptionTypes
        {
            get;
            protected set;
        }

        #region Methods

        public virtual Boolean ParseArguments(String[] arguments, out CommandOptions commandOptions)
        {
            Boolean result = false;
            CommandOptions resultOptions = null;

            Parser parser = new Parser(config => { config.CaseSensitive = false; config.CaseInsensitiveEnumValues = true; config.ParsingCulture = System.Globalization.CultureInfo.CurrentCulture; });
            ParserResult<object> parserResult = parser.ParseArguments(arguments, this.CommandOptionTypes);
            parserResult.WithParsed(opts =>
            {
                // Every type in CommandOptionTypes must derive from CommandOptions, otherwise this
                // cast throws inside the callback.
                resultOptions = (CommandOptions)opts;
                this._invokedVerb = resultOptions.CommandVerb;
                if (!resultOptions.Help)
                    result = true;
            });

            commandOptions = resultOptions;
            return result;
        }

        public Boolean ParseArguments<TCommandOptions>(String[] arguments, out TCommandOptions commandOptions)
            where TCommandOptions : CommandOptions
        {
            Boolean result = false;
            TCommandOptions resultOptions = null;

            Parser parser = new Parser(config => { config.CaseSensitive = false; config.CaseInsensitiveEnumValues = true; config.ParsingCulture = System.Globalization.CultureInfo.CurrentCulture; });
            ParserResult<object> parserResult = parser.ParseArguments(arguments, this.CommandOptionTypes);
            parserResult.WithParsed(opts =>
            {
                // If the parsed verb's class is not TCommandOptions, this cast throws
                // InvalidCastException rather than returning false.
                resultOptions = (TCommandOptions)opts;
                this._invokedVerb = resultOptions.CommandVerb;
                if (!resultOptions.Help)
                    result = true;
            });

            commandOptions = resultOptions;
            return result;
        }

        public override String GetUsage()
        {
            String sb = GetHelpText();
            sb += GetVerbOptions(this._invokedVerb);

            return sb;
        }

        protected virtual String GetVerbOptions(String verb)
        {
            String verbOptions = String.Empty;

            foreach (Type optionType in this.CommandOptionTypes)
            {
                VerbAttribute pVerbAttribute = optionType.GetCustomAttribute<VerbAttribute>();

                if (pVerbAttribute != null)
                {
                    // A null or empty verb matches every verb class, and otherwise names match
                    // ignoring case. With verbs "import" and "export" and "Export" invoked, only
                    // the export block is printed. Types without VerbAttribute are left out.
                    if (String.IsNullOrEmpty(verb) || pVerbAttribute.Name.Equals(verb, StringComparison.OrdinalIgnoreCase))
                    {
                        verbOptions += Environment.NewLine;
                        verbOptions += String.Format("{0}", pVerbAttribute.Name) + Environment.NewLine;
                        verbOptions += GetOptions(optionType);
                    }
                }
            }

            return verbOptions;
        }

        #endregion
    }
}
