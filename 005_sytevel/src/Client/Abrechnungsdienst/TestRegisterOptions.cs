/*
 * Runs the TestRegister verb. It passes one required register number to the service operation of
 * the same name, then disposes the client.
 */
using NLog;
using System;
using CommandLine;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("TestRegister", false)]
	public class TestRegisterOptions : CommonOptions
	{
		[Option('r', "Register", Required = true, HelpText = "Registernummer")]
		public String Register { get; set; }

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().TestRegister(Register);
			}
		}
	}
}
