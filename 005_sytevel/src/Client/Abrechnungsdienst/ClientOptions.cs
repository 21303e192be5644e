/*
 * Top-level verb options for the client: the constructor names the verb "Abrechnungsdienst Client"
 * and lists the command option types that the VerbOptions base receives through
 * CommandOptionTypes.
 */
using NLog;

using sytevel.Common.Core.CommandLineParser.Model;

namespace sytevel.Client.Abrechnungsdienst
{
    public class ClientOptions : VerbOptions
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public ClientOptions()
            : base("Abrechnungsdienst Client")
        {
            // Each entry is a command options type; this array is the whole set of commands for
            // this verb, so a new command class has to be added here, and the base receives them
            // in this order.
            CommandOptionTypes = new[]
            {
                typeof(TestDatabaseOptions),
                typeof(TestRegisterOptions),
                typeof(TestInstitutionOptions),
                typeof(CheckBFSAccountOptions),
                typeof(CreateCompanyOptions),
                typeof(EMailOptions),
                typeof(ExportAccountingOptions),
                typeof(ExportCommissionDataOptions),
                typeof(ImportDeductionsOptions),
                typeof(ImportScannedImagesOptions),
                typeof(PrintPendingInvoicesOptions),
                typeof(PrintDuplicatesOptions),
                typeof(PrintOptions),
                typeof(ValidateScannedDocumentsOptions),
                typeof(CreateTransaktionenOptions),
                typeof(ImportKorrekturbelegeOptions),
                typeof(UpdateUrsprungsFallOptions),
                typeof(CopyMLBToFactomatOptions)
            };
        }
    }
}
