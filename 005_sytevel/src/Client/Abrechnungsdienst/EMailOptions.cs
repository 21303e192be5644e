/*
 * Runs the EMail verb. It forwards a report directory, a file mask selecting report files, a
 * subject, a body file path and a preview flag unchanged to the service's EMail operation.
 */
using NLog;
using System;
using CommandLine;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("EMail", false)]
	public class EMailOptions : CommonOptions
	{
		[Option('r', "ReportDirectory", Required = true, HelpText = "Reportverzeichnis")]
		public String ReportDirectory { get; set; }

		[Option('m', "ReportFileMask", Required = true, HelpText = "Filter für Reportdatei(en)")]
		public String ReportFileMask { get; set; }

		[Option('s', "Subject", Required = true, HelpText = "Betreff")]
		public String Subject { get; set; }

		[Option('b', "BodyFile", Required = true, HelpText = "Inhaltsdatei")]
		public String BodyFile { get; set; }

		/// <summary>
		/// A bool switch that is false unless given on the command line and is passed on as is.
		/// </summary>
		[Option('p', "Preview", Required = false, HelpText = "Vorschau")]
		public Boolean Preview { get; set; }

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().EMail(ReportDirectory, ReportFileMask, Subject, BodyFile, Preview);
			}
		}
	}
}
