/*
 * Runs the PrintPendingInvoices verb. It sends an output UNC directory and an optional register
 * number and institution number to the service, and any filter left out reaches the service as
 * null. The client is disposed after the call returns or throws.
 */
using NLog;
using System;
using CommandLine;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("PrintPendingInvoices", false)]
	public class PrintPendingInvoicesOptions : CommonOptions
	{
		[Option('o', "OutputDirectoryUNC", Required = true, HelpText = "Ausgabeverzeichnis als UNC Pfad.")]
		public String OutputDirectoryUNC { get; set; }

		[Option('r', "Register", Required = false, HelpText = "Registernummer")]
		public String Register { get; set; }

		[Option('i', "InstitutionNo", Required = false, HelpText = "Institutionskennzeichen")]
		public String InstitutionNo { get; set; }

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().PrintPendingInvoices(OutputDirectoryUNC, Register, InstitutionNo);
			}
		}
	}
}
