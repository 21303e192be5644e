/*
 * Runs the ImportDeductions verb. It hands one required base UNC directory to the service
 * operation of the same name and disposes the client afterwards.
 */
using NLog;
using System;
using CommandLine;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("ImportDeductions", false)]
	public class ImportDeductionsOptions : CommonOptions
	{
		[Option('b', "BaseDirectoryUNC", Required = true, HelpText = "Basisverzeichnis als UNC Pfad.")]
		public String BaseDirectoryUNC { get; set; }

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().ImportDeductions(BaseDirectoryUNC);
			}
		}
	}
}
