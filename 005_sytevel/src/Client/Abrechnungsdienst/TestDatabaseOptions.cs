/*
 * Runs the TestDatabase verb without calling a service operation. It reads the Company whose
 * Register equals the given value through a unit of work taken from the client. It then logs that
 * company's caption and institution number, or logs that none was found.
 */
using NLog;
using System;
using System.Linq;
using CommandLine;
using sytevel.Common.Abrechnungsdienst.Model;

namespace sytevel.Client.Abrechnungsdienst
{
	[Verb("TestDatabase", false)]
	public class TestDatabaseOptions : CommonOptions
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		[Option('r', "Register", Required = true, HelpText = "Registernummer")]
		public String Register { get; set; }

		public override void Execute()
		{
			using (var client = AbrechnungsdienstServiceClient.Create(Endpoint))
			using (var uow = client.GetClientUnitOfWork())
			{
				Company company = new DevExpress.Xpo.XPQuery<Company>(uow).Where(co => co.Register == Register).FirstOrDefault();

				if (company == null)
				{
					logger.Info("Es wurde kein Betrieb gür die Registrernummer '{0}' gefunden.", this.Register);
					return;
				}

				logger.Info("Der Betrieb '{0}' für das IK '{1}' gehört zur Registriernummer '{2}'.", company.DisplayCaption, company.InstitutionNo, company.Register);
			}
		}
	}
}
