/*
 * Runs the ValidateScannedDocuments verb. It passes a log UNC directory, optional register and
 * institution filters, and a validation step to the service operation of the same name.
 */
using NLog;
using System;
using CommandLine;
using sytevel.Common.Abrechnungsdienst.Model.Enumerations;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("ValidateScannedDocuments", false)]
	public class ValidateScannedDocumentsOptions : CommonOptions
	{
		[Option('l', "LogDirectoryUNC", Required = true, HelpText = "Protokollverzeichnis als UNC Pfad.")]
		public String LogDirectoryUNC { get; set; }

		[Option('r', "Register", Required = false, HelpText = "Registernummer")]
		public String Register { get; set; }

		[Option('i', "InstitutionNo", Required = false, HelpText = "Institutionskennzeichen")]
		public String InstitutionNo { get; set; }

		/// <summary>
		/// The help text lists V1, V2 and ALL. No default is set, so an omitted step is the enum's
		/// zero value.
		/// </summary>
		[Option('v', "ValidationStep", Required = false, HelpText = "Validierungsstufe (V1 / V2 / ALL)")]
		public ValidationStep ValidationStep { get; set; }

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().ValidateScannedDocuments(LogDirectoryUNC, Register, InstitutionNo, ValidationStep);
			}
		}
	}
}
