/*
 * Decides at runtime whether to open the bank-details web form. The form opens only if a flag file
 * exists in the API data directory and IsFormularErledigtAsync finds an unsent IK.
 * IsFormularErledigtAsync collects CompanyPreferences from two sources: the active billing setups
 * with an IK that bill through DPSC or factoring type B, and the preferences of managing companies
 * that have no 302 invoices since a fixed cutoff date. It then compares their IKs with the XML
 * list of sent mails for the current registration. A single IK missing from that list is enough to
 * launch AppUrl through the shell.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Xml.Serialization;

using NLog;

using DevExpress.Xpo;

using sytevel.Common.Core.Xml;

using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.SYREVAN.TZalravia;

using sytevel.Config.Service.SYREVAN;

using sytevel.Core.bl.XPO.TZalravia.Database;

using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.DI.Enumerations;

using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Core.bl.XPO.TZalravia.IN.Enumerations;
using DocumentType = sytevel.Core.bl.XPO.TZalravia.IN.Enumerations.DocumentType;

namespace sytevel.Common.SYREVAN.Formular
{
    /// <summary>
    /// Helfer-Klasse beim Checken des Formulars
    /// </summary>
    public class BankverbindungFormularHelper
    {
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shape of the per-registration XML file read by GetVersandteMails; IKs holds the
        /// institution numbers already handled.
        /// </summary>
        public class VersandteMails
        {
            public List<String> IKs { get; set; } = new List<String>();
        }

        /// <summary>
        /// Runs the flag-file check first, so with the feature off no database query runs.
        /// </summary>
        public async void CheckFormularAsync()
        {
            Settings settings = new Settings();
            // Only the presence of the flag file matters; its contents are not read.
            if (!File.Exists(Path.Combine(settings.ApiEndpointDatenVerzeichnis, settings.BankverbindungFormularEnabledFile)))
            {
                _logger.Debug("BankverbindungFormular ist nicht aktiviert.");
                return;
            }

            if (!await this.IsFormularErledigtAsync())
            {
                _logger.Debug($"öffne '{settings.AppUrl}'");
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                process.StartInfo = startInfo;
                startInfo.FileName = settings.AppUrl;
                // UseShellExecute lets the operating system open AppUrl with its default handler,
                // so a URL can be given instead of a program path.
                startInfo.UseShellExecute= true;
                process.Start();
            }
            else
            {
                _logger.Debug("Das BankverbindungFormular wurde bereits erledigt.");
            }
        }

        /// <summary>
        /// Returns true unless at least one collected preference has an IK missing from the
        /// sent-mail list.
        /// </summary>
        private async Task<Boolean> IsFormularErledigtAsync()
        {
            // Starting at true means an empty set of preferences counts as done.
            Boolean result = true;

            using (XPUnitOfWork unitOfWork = new XPUnitOfWork(CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>()))
            {
                // gibt es Einstellung von Abrechnungsbetrieben die Rechenzentrum sind
                _logger.Debug($"get betriebListe for Account '{unitOfWork.GetDataLayer<ITZalraviaDataLayer>().Registration}'");
                // First source: preferences whose managing company is active and has an IK, and
                // that either use DPSC or have a DPSC IK with factoring account type B.
                List<CompanyPreferences> rechnungseinstellungen = await unitOfWork.Query<CompanyPreferences>()
                    .Where(r => r.ManagingCompany != null && r.ManagingCompany.IsInactive == false && !String.IsNullOrEmpty(r.ManagingCompany.InstitutionNo) && (r.IsDpscUsed == true || (!String.IsNullOrEmpty(r.DpscInstitutionNo) &&r.FactoringAccountType == FactoringAccountType.B)))
                    .ToListAsync();
                _logger.Debug($"get betriebListe for Account '{unitOfWork.GetDataLayer<ITZalraviaDataLayer>().Registration}': '{rechnungseinstellungen.Count}' Rechnungseinstellungen mit IK und Abrechung über Rechenzentrum oder S+T Typ B gefunden.");

                // Second source: all active Abrechnungsbetriebe with an IK. Their invoices are
                // checked in the loop below.
                List<Company> betriebListe = await unitOfWork.Query<Company>()
                    .Where(c => c.IsInactive == false && c.CompanyType == CompanyType.Abrechnungsbetrieb && !String.IsNullOrEmpty(c.InstitutionNo))
                    .ToListAsync();
                _logger.Debug($"get betriebListe for Account '{unitOfWork.GetDataLayer<ITZalraviaDataLayer>().Registration}': '{betriebListe.Count}' Abrechnungsbetriebe mit IK gefunden.");
                DateTime vergleichsdatum = DateTime.ParseExact("2019-10-01", "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                foreach (Company betrieb in betriebListe)
                {
                    // Invoices are looked up for the managing company. Several Betriebe that share
                    // one managing company therefore query the same invoices.
                    Company abrechnungsbetrieb = betrieb.GetManagingCompany();
                    List<Invoice> betriebRechnungen = await unitOfWork.Query<Invoice>()
                        .Where(i => i.CreationDate >= vergleichsdatum
                            && i.Company == abrechnungsbetrieb
                            && (i.DocumentType == DocumentType.II_302E || i.DocumentType == DocumentType.II_302T || i.DocumentType == DocumentType.II_302E_EXT))
                        .ToListAsync();
                    _logger.Debug($"get betriebListe for Account '{unitOfWork.GetDataLayer<ITZalraviaDataLayer>().Registration}': '{betriebRechnungen.Count}' Kassenrechnungen für Betrieb '{abrechnungsbetrieb.DisplayCaption}' nach dem '{vergleichsdatum}' gefunden.");
                    // find Einstellung wenn nicht vorhanden dann hinzufügen.
                    if (betriebRechnungen?.Count == 0)
                    {
                        // A managing company without 302 invoices since the cutoff has its
                        // preferences added. Contains stops a preference from being listed twice,
                        // for example when the first query already found it or when another
                        // Betrieb led to the same preferences.
                        CompanyPreferences rechnungseinstellung = abrechnungsbetrieb.GetCompanyPreferences();
                        if (!rechnungseinstellungen.Contains(rechnungseinstellung))
                        {
                            rechnungseinstellungen.Add(rechnungseinstellung);
                        }
                        _logger.Debug($"get betriebListe for Account '{unitOfWork.GetDataLayer<ITZalraviaDataLayer>().Registration}': Einstellungen für Betrieb '{abrechnungsbetrieb.DisplayCaption}' hinzugefügt.");
                    }
                }

                rechnungseinstellungen.ToList();
                _logger.Debug($"get betriebListe for Account '{unitOfWork.GetDataLayer<ITZalraviaDataLayer>().Registration}': '{rechnungseinstellungen.Count}' Einstellungen gefunden.");


                // The registration number selects which sent-mail XML file is read.
                VersandteMails versandteMails = this.GetVersandteMails(unitOfWork.GetDataLayer<ITZalraviaDataLayer>().Registration);

                // Stops at the first preference whose IK is not listed, since one missing IK
                // already decides the result.
                foreach (CompanyPreferences tmpSetting in rechnungseinstellungen)
                {
                    String ik = tmpSetting.ManagingCompany.InstitutionNo;
                    if (!versandteMails.IKs.Contains(ik))
                    {
                        result = false;
                        _logger.Debug($"Betriebseinstellung die noch nicht versendet ist, gefunden. '{tmpSetting.DisplayCaption}' - '{ik}'.");
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the path from the data directory and the registration number. If no file exists,
        /// the list is empty, so every collected IK counts as unsent.
        /// </summary>
        private VersandteMails GetVersandteMails(String registiernummer)
        {
            Settings settings = new Settings();
            String xmlPath = $"{settings.ApiEndpointDatenVerzeichnis}\\{registiernummer}_VersandteMails.xml";

            VersandteMails versandteMails = new VersandteMails();
            if (File.Exists(xmlPath))
            {
                _logger.Debug($"XML Datei '{xmlPath}' lessen ...");
                versandteMails = XmlHelper.XmlUnSerialize<VersandteMails>(xmlPath);
            }

            return versandteMails;
        }
    }
}
