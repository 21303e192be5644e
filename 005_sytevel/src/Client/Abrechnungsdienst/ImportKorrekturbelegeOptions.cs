/*
 * Runs the ImportKorrekturbelege verb, forwarding an optional payout date to the service. When the
 * option is omitted, the service receives null.
 */
using NLog;
using CommandLine;
using System;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("ImportKorrekturbelege", false)]
	public class ImportKorrekturbelegeOptions : CommonOptions
	{
		[Option('a', "Auszahlungsdatum", Required = false, HelpText = "Auszahlungsdatum")]
		public DateTime? Auszahlungsdatum { get; set; }

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().ImportKorrekturbelege(Auszahlungsdatum);
			}
		}
	}
}
