/*
 * Defines the launcher's command-line verbs and turns each verb into an identifier string.
 * ClientOptions gives the base class the three verb types. Each verb's Execute joins the machine
 * name, the user name and the entry assembly's name. Launch first checks an optional register
 * number. Update reuses Launch's Execute unchanged, and Upload adds a fixed suffix instead.
 */
using CommandLine;

using sytevel.Common.Core.CommandLineParser.Model;

using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using sytevel.Common.Extensions;

namespace sytevel.Applications.CloudService.Launcher.app
{
    /// <summary>
    /// In dieser Datei sind die möglichen Quell-/Ziel-/diverse Kommandobereiche der Kommandozeile definiert. Hier wird auch der Name zur Erkennung eines PC gebildet
    /// </summary>
    public class ClientOptions : VerbOptions
    {
        public ClientOptions() : base("CloudService Launcher")
        {
            // UpdateOptions derives from LaunchOptions, so the Update verb also accepts the
            // register option.
            CommandOptionTypes = new Type[] { typeof(LaunchOptions), typeof(UploadOptions), typeof(UpdateOptions) };
        }
    }

    [Verb("Launch")]
    public class LaunchOptions : CommandOptions<string>
    {
        [Option('r', "register", Default = "", Required = false, HelpText = "Registriernummer die verwendet werden soll.")]
        public String Register { get; set; }

        public override string Execute()
        {
            string result = string.Empty;
            try {
                if (!string.IsNullOrEmpty(Register)) {
                    // The trimmed value is written back to Register, so later readers of the
                    // property see it without surrounding spaces.
                    Register = Register.Trim();
                    // For example, " 12345 " trims to "12345" and passes the length test, while
                    // "1234" fails it and throws. An empty or missing register skips this check
                    // entirely.
                    if (Register.Length != 5 || !Register.IsNumeric())
                    {
                        throw new ArgumentException(string.Format("Die Registriernummer '{0}' ist ungültig.", Register));
                    }
                }
                // Path.GetFileName removes any directory part, so machine PC1, user user1 and
                // entry name App give "PC1_user1_App".
                string entryName = Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name);
                result = $"{Environment.MachineName}_{Environment.UserName}_{entryName}";
            } catch (Exception) {
                throw;
            }
            return result;
        }
    }

    [Verb("Upload")]
    public class UploadOptions : CommandOptions<string>
    {
        public override string Execute()
        {
            string result = string.Empty;
            try {
                string entryName = Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name);
                // Builds the same three-part name as Launch with a fixed suffix appended, and does
                // no register check.
                result = string.Format("{0}_{1}_{2}_UploadServiceClient",
                                       Environment.MachineName, Environment.UserName, entryName);
            } catch (Exception) {
                throw;
            }
            return result;
        }
    }

    [Verb("Update")]
    public class UpdateOptions : LaunchOptions
    {
        [Option('s', "silent", Default = false, Required = false, HelpText = "Lädt ein zur Verfügung stehendes Update automatisch herunter. (Erfordert Administrationrechte.)")]
        public Boolean Silent { get; set; }

        public override string Execute()
        {
            string result = string.Empty;
            try {
                // Runs Launch's Execute, so Update gets the same register validation and the same
                // identifier as Launch.
                result = base.Execute();
            } catch (Exception) {
                throw;
            }
            return result;
        }
    }
}
