/*
 * Runs the CreateTransaktionen verb. It takes no options beyond the common ones and calls the
 * service operation once.
 */
using NLog;
using CommandLine;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("CreateTransaktionen", false)]
	public class CreateTransaktionenOptions : CommonOptions
	{
		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().CreateTransaktionen();
			}
		}
	}
}
