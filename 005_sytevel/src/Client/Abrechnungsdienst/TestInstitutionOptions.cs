/*
 * Runs the TestInstitution verb. It passes one required institution number to the service
 * operation of the same name and disposes the client afterwards.
 */
using NLog;
using System;
using CommandLine;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("TestInstitution", false)]
	public class TestInstitutionOptions : CommonOptions
	{
		[Option('i', "InstitutionNo", Required = true, HelpText = "Institutionskennzeichen")]
		public String InstitutionNo { get; set; }

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().TestInstitution(InstitutionNo);
			}
		}
	}
}
