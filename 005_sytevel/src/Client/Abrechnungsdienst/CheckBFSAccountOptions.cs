/*
 * Runs the CheckBFSAccount verb. It asks the service to check the account of one customer
 * institution number. If the call fails and a status file path was given, it writes the error
 * chain to that file and then rethrows. On success no file is written.
 */
using NLog;
using System;
using System.IO;
using System.Text;
using CommandLine;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("CheckBFSAccount", false)]
	public class CheckBFSAccountOptions : CommonOptions
	{
		private const String ERROR_SECTION = "[ErrorMessage]";
		private const String ERROR_VALUE = "Error=";

		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		[Option('c', "CustomerInstitutionNo", Required = true, HelpText = "Institutionskennzeichen des Kunden.")]
		public String CustomerInstitutionNo { get; set; }

		[Option('s', "StatusFile", Required = false, HelpText = "Statusdatei für Rückgabe der Fehlermeldung.")]
		public String StatusFile { get; set; }

		public override void Execute()
		{
			try
			{
				using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
				{
					client.GetChannel().CheckBFSAccount(CustomerInstitutionNo);
				}
			}
			catch (Exception error)
			{
				if (!String.IsNullOrEmpty(StatusFile))
				{
					// If writing the file itself throws, that exception leaves Execute in place of
					// the service error.
					WriteStatusFile(StatusFile, error);
				}

				throw error;
			}
		}

		private void WriteStatusFile(String statusFile, Exception error)
		{
			try
			{
				if (error != null)
				{
					String statusContent = ERROR_VALUE;

					statusContent = ERROR_SECTION + Environment.NewLine;
					// Inner messages follow on their own lines without the prefix. For example,
					// outer "Timeout" with inner "Closed" gives the lines [ErrorMessage],
					// Error=Timeout and Closed, each ending in a newline.
					statusContent = statusContent + ERROR_VALUE + error.Message;

					for (Exception ex = error.InnerException; ex != null; ex = ex.InnerException)
					{
						statusContent += Environment.NewLine;
						statusContent += ex.Message;
					}

					statusContent += Environment.NewLine;

					File.WriteAllText(statusFile, statusContent, Encoding.Default);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
