/*
 * Runs the CopyMLBToFactomat verb. It passes an output UNC directory, an optional register number
 * and a from/to date pair straight to the service operation of the same name. The using block
 * disposes the client after the call, whether the call returns or throws.
 */
using NLog;
using CommandLine;
using System;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("CopyMLBToFactomat", false)]
	public class CopyMLBToFactomatOptions : CommonOptions
	{
		[Option('o', "OutputDirectoryUNC", Required = true, HelpText = "Ausgabeverzeichnis als UNC Pfad.")]
		public String OutputDirectoryUNC { get; set; }

		[Option('r', "Register", Required = false, HelpText = "Registernummer")]
		public String Register { get; set; }

		[Option('v', "PrintDate", Required = true, HelpText = "von Datum")]
		public DateTime? VonDatum { get; set; }

		[Option('b', "PrintDate", Required = true, HelpText = "bis Datum")]
		public DateTime? BisDatum { get; set; }

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().CopyMLBToFactomat(OutputDirectoryUNC, Register, VonDatum, BisDatum);
			}
		}
	}
}
