/*
 * Runs the ExportCommissionData verb, passing an output file UNC path and the WhatIf flag to the
 * service. Per the option's help text, true keeps the export out of the database.
 */
using NLog;
using System;
using CommandLine;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("ExportCommissionData", false)]
	public class ExportCommissionDataOptions : CommonOptions
	{
		[Option('o', "OutputFileUNC", Required = true, HelpText = "Ausgabedatei als UNC Pfad.")]
		public String OutputFileUNC { get; set; }

		[Option('w', "WhatIf", Required = false, Default = false, HelpText = "Bei true wird der Export nicht in die Datenbank geschrieben.")]
		public Boolean WhatIf { get; set; }

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().ExportCommissionData(OutputFileUNC, WhatIf);
			}
		}
	}
}
