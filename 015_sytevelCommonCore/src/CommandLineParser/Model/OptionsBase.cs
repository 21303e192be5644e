/*
 * Base for command-line option classes: a derived class declares properties carrying
 * OptionAttribute, ParseArguments fills an instance of that class through the CommandLine library,
 * and GetUsage builds a plain-text usage screen. The screen is a heading followed by one line per
 * declared option. The product name given to the constructor is used only in that heading. A set
 * Help switch turns a successful parse into a false result, so the caller can show GetUsage
 * instead of running.
 */
using CommandLine;
using CommandLine.Text;
using System;
using System.Reflection;
using sytevel.Common.Extensions;

namespace sytevel.Common.Core.CommandLineParser.Model
{
    public abstract class OptionsBase
    {
        /// <summary>
        /// The product name is stored once and is read only when GetHelpText builds the heading.
        /// </summary>
        public OptionsBase(String productName)
        {
            ProductName = productName;
        }

        public String ProductName
        {
            get;
            private set;
        }

        /// <summary>
        /// GetOptions skips exactly the short name '?', so this switch never appears in the option
        /// listing. ParseArguments treats a set value as a request for usage rather than as a
        /// successful parse.
        /// </summary>
        [Option('?', Required = false, Default = false, HelpText = "Zeigt diesen Hilfetext an.")]
        public Boolean Help
        {
            get;
            set;
        }

        /// <summary>
        /// Parses the arguments as type T, matching option names and enum values without regard to
        /// case and reading values in the current culture (dates as dd.MM.yyyy on German machines). Returns
        /// true only when parsing succeeds and the help switch is not set. On a parse error the out
        /// value stays default (null for a class T). When help is requested, the parsed options are
        /// still handed out so the caller can print usage.
        /// </summary>
        public Boolean ParseArguments<T>(String[] arguments, out T parsedOptions) where T : OptionsBase
        {
            Boolean result = false;
            T resultOptions = default(T);

            Parser parser = new Parser(config => { config.CaseSensitive = false; config.CaseInsensitiveEnumValues = true; config.ParsingCulture = System.Globalization.CultureInfo.CurrentCulture; });
            ParserResult<T> parserResult = parser.ParseArguments<T>(arguments);
            parserResult.WithParsed(opts =>
            {
                resultOptions = opts;
                if (!resultOptions.Help)
                    result = true;
            });

            parsedOptions = resultOptions;
            return result;
        }

        protected String GetHelpText()
        {
            String assemblyVersionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            String assemblyCopyright = Assembly.GetExecutingAssembly().GetCopyright();

            HelpText helpText = new HelpText()
            {
                Heading = new HeadingInfo(String.Format("<{0}>", ProductName), String.Format("<{0}>", assemblyVersionString)),
                AdditionalNewLineAfterOption = true,
                AddDashesToOption = true
            };
            helpText.AddPreOptionsLine(String.Format("<{0}>", assemblyCopyright));
            helpText.AddPreOptionsLine("");

            return helpText;
        }

        /// <summary>
        /// GetType() makes the listing cover the properties of the derived options class, not of
        /// this base class.
        /// </summary>
        public virtual String GetUsage()
        {
            String sb = String.Empty;
            sb += GetHelpText();
            sb += Environment.NewLine;
            sb += GetOptions(GetType());
            sb += Environment.NewLine;

            return sb;
        }

        protected virtual String GetOptions(Type type)
        {
            String globalOptions = String.Empty;

            PropertyInfo[] pinfos = type.GetProperties();

            if (type != null)
            {
                foreach (var pinfo in pinfos)
                {
                    Object[] attrs = pinfo.GetCustomAttributes(typeof(OptionAttribute), true);
                    if (attrs != null && attrs.Length > 0)
                    {
                        // Only the first OptionAttribute on a property is used. Required options
                        // are printed bare and optional ones in brackets, so Option('f', "file",
                        // HelpText = "Datei") with Required = false gives "  [-f, --file
                        // (Datei)]".
                        OptionAttribute option = attrs[0] as OptionAttribute;
                        if (!option.ShortName.Equals("?", StringComparison.OrdinalIgnoreCase))
                        {
                            if (option.Required)
                            {
                                globalOptions += String.Format("  -{0}, --{1}  ({2})", option.ShortName, option.LongName, option.HelpText);
                                globalOptions += Environment.NewLine;
                            }
                            else
                            {
                                globalOptions += String.Format("  [-{0}, --{1}  ({2})]", option.ShortName, option.LongName, option.HelpText);
                                globalOptions += Environment.NewLine;
                            }
                        }
                    }
                }
            }

            return globalOptions;
        }
    }
}
