/*
 * Runs the UpdateUrsprungsFall verb with an optional register number and a WhatIf flag. The flag
 * fills the service parameter named useTestMode, and per its help text true leaves the database
 * unchanged.
 */
using NLog;
using System;
using CommandLine;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("UpdateUrsprungsFall", false)]
	public class UpdateUrsprungsFallOptions : CommonOptions
	{
		[Option('r', "Register", Required = false, HelpText = "Registernummer")]
		public String Register { get; set; }

		[Option('w', "WhatIf", Required = false, Default = false, HelpText = "Bei true werden die Änderungen nicht in die Datenbank geschrieben.")]
		public Boolean WhatIf { get; set; }

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().UpdateUrsprungsFall(Register, WhatIf);
			}
		}
	}
}
