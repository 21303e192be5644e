/*
 * Builds commission settlements (Salary records) from prescription evidences that have not been
 * settled yet, and exposes progress, count and a result message as non-persistent properties.
 * ExecuteAsync loads the eligible evidences sorted so that each provider/company pair is
 * contiguous. It then keeps one open Salary at a time. Whenever the provider or the prescription's
 * company changes, it calculates, propagates and commits the open Salary before starting a new
 * one. Each evidence becomes one position and is flagged as settled, and the last open Salary is
 * closed after the loop.
 */
namespace sytevel.Core.bl.XPO.TZalravia.CS
{
    using System;
    using System.Threading.Tasks;
    using DevExpress.Xpo;
    using NLog;
    using sytevel.Common.Core;
    using sytevel.Common.Core.Xpo;
    using sytevel.Common.Core.Xpo.Extensions;
    using sytevel.Core.bl.XPO.TZalravia.CS.Enumerations;
    using sytevel.Core.bl.XPO.TZalravia.Database;
    using sytevel.Core.bl.XPO.TZalravia.DI;
    using sytevel.Core.bl.XPO.TZalravia.IC;
    using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
    using System.Linq;

    [NonPersistent]
    public class ProvisionsabrechnungsAssistent : NonPersistentEntity
    {
        private static readonly Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        private double _progress;
        private int _anzahl;
        private string _ergebnis;

        private const string TEST_ACCOUNTS = "00002, 00003, 00004, 00005, 00012, 00013, 00014, 00015, 00016";

        public ProvisionsabrechnungsAssistent(Session session)
            : base(session)
        {
        }

        [NonPersistent]
        public double Progress
        {
            get { return _progress; }
            set { SetPropertyValue(nameof(Progress), ref _progress, value); }
        }

        [NonPersistent]
        public int Anzahl
        {
            get { return _anzahl; }
            // Each assignment, including the Anzahl++ increments in ExecuteAsync, also rewrites
            // Ergebnis, so the message follows the current count.
            set { SetPropertyValue(nameof(Anzahl), ref _anzahl, value); OnAnzahlChanged(); }
        }

        private void OnAnzahlChanged()
        {
            this.Ergebnis = $"'{this.Anzahl}' Provisonsabrechnungen wurden erstellt.";
        }

        [NonPersistent]
        public string Ergebnis
        {
            get { return _ergebnis; }
            set { SetPropertyValue(nameof(Ergebnis), ref _ergebnis, value); }
        }

        public async Task ExecuteAsync()
        {
            double toDo = 0;
            double done = 0;

            using (var uow = this.GetDataLayer<TZalraviaDataLayer>().CreateUnitOfWork())
            {
                // Eligible evidences are unsettled and have a service and a provider with a
                // commission profile and start date. Their prescription must be at least Cleared,
                // ready for clearing, and cleared on or after the provider's commission start. The
                // sort by provider, then company, is what the grouping in the loop relies on.
                var wfallnachweis = uow.Query<Einzelfallnachweis>()
                    .Where(e => e.IsProvisionsabrechnungErstellt == false &&
                        e.Leistung != null &&
                        e.Behandler != null &&
                        e.Behandler.Provisionsprofil != null &&
                        e.Behandler.Provisionsbeginn != null &&
                        e.Verordnung != null &&
                        e.Verordnung.Flowstate >= Flowstate.Cleared &&
                        e.Verordnung.IsReadyForClearing == true &&
                        e.Verordnung.ClearingDate >= e.Behandler.Provisionsbeginn
                    )
                    .OrderBy(e => e.Behandler)
                    .ThenBy(e => e.Verordnung.Company)
                    .ThenBy(e => e.Verordnung.UserKey)
                    .ToList();

                toDo = wfallnachweis.Count;

                _logger.Debug("Provisionsabrechnung erstellen -> ToDo: '{0}'", toDo);

                ExceptionFactory.ThrowIf(!wfallnachweis.Any(), "Es existieren keine Abrechnungsfälle für die Provisionsabrechnungen erstellt werden können.");

                // Loop state: the open Salary, the company it was started for, and whether its
                // provider counts as employed.
                Salary provisionsabrechnung = null;
                Company workingCompany = null;
                bool isAngestellter = false;

                foreach (var wfnachweis in wfallnachweis)
                {
                    // A group ends when the provider or the prescription's company differs from
                    // the open Salary; the open one is finished before a new one is created below.
                    if (provisionsabrechnung == null || !provisionsabrechnung.Provider.Equals(wfnachweis.Behandler) || !wfnachweis.Verordnung.Company.Equals(workingCompany))
                    {
                        if (provisionsabrechnung != null)
                        {
                            provisionsabrechnung.Calculate();
                            provisionsabrechnung.Propagate(1);

                            // Groups are committed one by one, so if a later group throws, earlier
                            // groups stay saved and the open group is not committed here.
                            uow.CommitChanges();

                            _logger.Debug(
                                "Provisionsabrechnung erstellen -> Abrechnung für: '{0}' erstellt", 
                                provisionsabrechnung.PayMaster?.UserKey);

                            this.Anzahl++;
                            provisionsabrechnung = null;
                        }

                        ExceptionFactory.ThrowIf(wfnachweis.Behandler.Provisionsprofil == null,
                            "Der Mitarbeiter '{0}' hat kein Provisionsprofil.",
                            wfnachweis.Behandler.DisplayCaption);
                    }

                    if (provisionsabrechnung == null)
                    {
                        workingCompany = wfnachweis.Verordnung.Company;

                        provisionsabrechnung = uow.CreateEntity<Salary>();
                        provisionsabrechnung.Provider = wfnachweis.Behandler;
                        provisionsabrechnung.CreationDate = DateTime.Today;

                        // A provider with no company, or with the prescription's company, is his
                        // own paymaster; otherwise the prescription's company pays and the Salary
                        // is booked to the provider's company.
                        if (wfnachweis.Behandler.Company == null || wfnachweis.Behandler.Company.Equals(wfnachweis.Verordnung.Company))
                        {
                            provisionsabrechnung.PayMaster = wfnachweis.Behandler;
                            provisionsabrechnung.Company = workingCompany;
                            isAngestellter = true;
                        }
                        else
                        {
                            provisionsabrechnung.PayMaster = workingCompany;
                            provisionsabrechnung.Company = wfnachweis.Behandler.Company;
                            isAngestellter = false;
                        }
                    }

                    var provisionsabrechnungsposition = provisionsabrechnung.AddProvisionsabrechnungsposition(wfnachweis);

                    // The sign factor is set before the position's Calculate runs.
                    if (isAngestellter)
                    {
                        provisionsabrechnungsposition.Vorzeichenfaktor = -1;
                    }
                    else
                    {
                        provisionsabrechnungsposition.Vorzeichenfaktor = 1;
                    }

                    provisionsabrechnungsposition.Calculate();

                    // The flag keeps this evidence out of the query on later runs and is committed
                    // with its group.
                    wfnachweis.Provisionsabrechnungsposition = provisionsabrechnungsposition;
                    wfnachweis.IsProvisionsabrechnungErstellt = true;

                    done++;
                    this.Progress = Math.Max(0, 100 / (toDo / done) - 10);
                    // Each item awaits at least 10 ms, so 1,000 evidences add at least ten
                    // seconds.
                    await Task.Delay(10);
                }

                // Raised to 95 before the last group is closed and to 100 after its commit.
                this.Progress = 95;
                // das letzte Element der foreach-Schleife
                if (provisionsabrechnung != null)
                {
                    provisionsabrechnung.Calculate();
                    provisionsabrechnung.Propagate(1);

                    uow.CommitChanges();

                    _logger.Debug(
                        "Provisionsabrechnung erstellen -> Abrechnung für: '{0}' erstellt",
                        provisionsabrechnung.PayMaster?.UserKey);

                    this.Anzahl++;
                    provisionsabrechnung = null;
                }

                this.Progress = 100;
                await Task.CompletedTask;
            }
        }
    }
}
