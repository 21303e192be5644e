// Stands in for the Stammdatendienst server (master data service), which is not part of this code: the duplex object
// service of 028 over an in-memory store of 009's HPN model, seeded with HPNStammdatenAssistent.Import() while it holds
// no position. SucheHPN splits the search term into words (letters and digits, as HPNSuchwort allows them) and scores
// each position by the priorities of its mappings of those words for the form asked for; it answers with the
// positions of the highest score and logs each search as an HPNSuchanfrage of the caller (for callers without
// credentials, as 031's, the login of this machine's user). Faults carry the exception's message.
using System;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Stammdatendienst.Contract;
using sytevel.Common.Stammdatendienst.Model;
using sytevel.Common.Stammdatendienst.Model.Enumerations;
using sytevel.Service.Abrechnungsdienst;
using sytevel.Service.Core.Xpo.Service;

namespace sytevel.Stubs.Stammdatendienst
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class StammdatendienstService : ObjectDuplexService, IStammdatendienstService
    {
        private static readonly IDataStore store = new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema);

        /// <summary>
        /// Opens the service at net.tcp://127.0.0.1:port/StammdatendienstService/IStammdatendienstService.
        /// </summary>
        public static ServiceHost Open(int port)
        {
            return WindowsLoginInspector.Open(typeof(StammdatendienstService), typeof(IStammdatendienstService), port);
        }

        protected override IDBDataLayer CreateServiceDataLayer()
        {
            return new InMemoryDataLayer(XPReflectionDictionary.GetDictionary(new[] { typeof(HPN).Assembly }), store);
        }

        public OperationResult<string[]> SucheHPN(string suchbegriff, Muster muster)
        {
            return Execute(() =>
            {
                using (UnitOfWork unitOfWork = GetSessionUnitOfWork())
                {
                    if (!new XPCollection<HPN>(unitOfWork).Any())
                    {
                        new HPNStammdatenAssistent(unitOfWork).Import();
                        // Import leaves the description empty, which HPN requires: each seeded position is named after its words.
                        foreach (HPN hpn in unitOfWork.GetObjectsToSave().OfType<HPN>())
                            hpn.Bezeichnung = string.Join(", ", hpn.Suchworte.Select(mapping => mapping.Suchwort.Suchwort));
                        unitOfWork.CommitChanges();
                    }

                    var words = Regex.Matches(suchbegriff ?? string.Empty, HPNSuchwort.SUCHWORT_REGEX).Cast<Match>().Select(word => word.Value.ToUpperInvariant()).ToList();
                    var scores = new XPCollection<HPNSuchwortMapping>(unitOfWork)
                        .Where(mapping => mapping.Muster == muster && mapping.HPN != null && mapping.Suchwort != null && words.Contains(mapping.Suchwort.Suchwort.ToUpperInvariant()))
                        .GroupBy(mapping => mapping.HPN.PositionsNummer)
                        .Select(position => new { PositionsNummer = position.Key, Score = position.Sum(mapping => (int)mapping.Prioritaet) })
                        .ToList();
                    string[] result = scores.Where(position => position.Score == scores.Max(best => best.Score))
                        .Select(position => position.PositionsNummer).OrderBy(number => number, StringComparer.Ordinal).ToArray();

                    new HPNSuchanfrage(unitOfWork)
                    {
                        RegistrierNummer = Serial,
                        BenutzerName = Login,
                        Muster = muster,
                        Suchbegriff = suchbegriff,
                        Ergebnis = string.Join(";", result),
                        ErgebnisAnzahl = result.Length,
                    };
                    unitOfWork.CommitChanges();

                    return result;
                }
            });
        }
    }
}
