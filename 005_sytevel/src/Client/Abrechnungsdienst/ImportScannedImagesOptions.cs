/*
 * Runs the ImportScannedImages verb. It passes one required UNC image directory to the service
 * operation of the same name, then disposes the client.
 */
using NLog;
using System;
using CommandLine;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("ImportScannedImages", false)]
	public class ImportScannedImagesOptions : CommonOptions
	{
		[Option('i', "ImageDirectoryUNC", Required = true, HelpText = "Imageverzeichnis als UNC Pfad.")]
		public String ImageDirectoryUNC { get; set; }

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().ImportScannedImages(ImageDirectoryUNC);
			}
		}
	}
}
