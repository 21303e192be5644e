/*
 * Runs the PrintDuplicates verb. It sends an output UNC directory plus an optional register,
 * invoice number and print date to the service, with the invoice number placed before the date in
 * the call.
 */
using NLog;
using System;
using CommandLine;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("PrintDuplicates", false)]
	public class PrintDuplicatesOptions : CommonOptions
	{
		[Option('o', "OutputDirectoryUNC", Required = true, HelpText = "Ausgabeverzeichnis als UNC Pfad.")]
		public String OutputDirectoryUNC { get; set; }

		[Option('r', "Register", Required = false, HelpText = "Registernummer")]
		public String Register { get; set; }

		[Option('p', "PrintDate", Required = false, HelpText = "Druckdatum")]
		public DateTime? PrintDate { get; set; }

		/// <summary>
		/// Not nullable, so when omitted the service receives 0, while an omitted PrintDate arrives
		/// as null.
		/// </summary>
		[Option('i', "InvoiceUserKey", Required = false, HelpText = "Rechnungsnummer (Krankenkasse)")]
		public Int32 InvoiceUserKey { get; set; }

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().PrintDuplicates(OutputDirectoryUNC, Register, InvoiceUserKey, PrintDate);
			}
		}
	}
}
