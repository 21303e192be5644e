/*
 * Runs the ExportAccounting verb. It sends an output UNC directory, an account type, an account
 * date and a prebook account to the service. The call orders the values differently from the
 * property declarations.
 */
using NLog;
using System;
using CommandLine;
using sytevel.Common.Abrechnungsdienst.Model.Enumerations;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("ExportAccounting", false)]
	public class ExportAccountingOptions : CommonOptions
	{
		[Option('o', "OutputDirectoryUNC", Required = true, HelpText = "Ausgabeverzeichnis als UNC Pfad.")]
		public String OutputDirectoryUNC { get; set; }

		[Option('d', "AccountDate", Required = true, HelpText = "AccountDate")]
		public DateTime AccountDate { get; set; }

		[Option('p', "PrebookAccount", Required = true, HelpText = "PrebookAccount")]
		public String PrebookAccount { get; set; }

		/// <summary>
		/// Defaults to None (value 0). Per the help text, None stands for all account types.
		/// </summary>
		[Option('t', "AccountType", Required = false, Default = AccountType.None, HelpText = "AccountType (A/B) - Wenn keine Angabe dann werden alle Typen berücksichtigt.")]
		public AccountType AccountType { get; set; }
	

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().ExportAccounting(OutputDirectoryUNC, AccountType, AccountDate, PrebookAccount);
			}
		}
	}
}
