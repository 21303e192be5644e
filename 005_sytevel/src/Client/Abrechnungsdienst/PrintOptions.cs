/*
 * Runs the Print verb. It forwards a report path and optional filters (register, report ID, a
 * from/through date range and account type) to the service's Print operation, reordering them so
 * AccountType comes last.
 */
using NLog;
using System;
using CommandLine;
using sytevel.Common.Abrechnungsdienst.Model.Enumerations;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("Print", false)]
	public class PrintOptions : CommonOptions
	{
		[Option('p', "ReportPath", Required = true, HelpText = "Ausgabeverzeichnis als UNC Pfad.")]
		public String ReportPath { get; set; }

		[Option('r', "Register", Required = false, HelpText = "Registernummer")]
		public String Register { get; set; }

		/// <summary>
		/// When left unset, this is 0, which is AccountType.None.
		/// </summary>
		[Option('a', "AccountType", Required = false, HelpText = "AccountTyp (A/B)")]
		public AccountType AccountType { get; set; }

		/// <summary>
		/// Per the help text, leaving this out means all reports; the service then receives null.
		/// </summary>
		[Option('i', "ReportID", Required = false, HelpText = "ReportID (keine Angabe = ALL)")]
		public String ReportID { get; set; }

		[Option('f', "FromDate", Required = false, HelpText = "Von-Datum (dd.MM.yyyy)")]
		public DateTime? FromDate { get; set; }

		[Option('t', "ThroughDate", Required = false, HelpText = "Bis-Datum (dd.MM.yyyy)")]
		public DateTime? ThroughDate { get; set; }

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			{
				client.GetChannel().Print(ReportPath, Register, ReportID, FromDate, ThroughDate, AccountType);
			}
		}
	}
}
