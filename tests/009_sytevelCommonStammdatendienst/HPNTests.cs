using System;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Client.Stammdatendienst;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Core.Xpo.Service.Model;
using sytevel.Common.Stammdatendienst.Contract;
using sytevel.Common.Stammdatendienst.Model;
using sytevel.Common.Stammdatendienst.Model.Enumerations;
using sytevel.Service.Core.Host;
using sytevel.Stubs.Stammdatendienst;
using Xunit;

namespace sytevel.Tests.Stammdatendienst
{
    public class HPNTests
    {
        [Fact]
        public void A_position_number_is_refused_while_another_entry_holds_it()
        {
            var dataLayer = InMemoryConnectionHelper.GetInMemoryDataLayer(new[] { typeof(HPN), typeof(HPNSuchwortMapping), typeof(HPNSuchwort) }, AutoCreateOption.DatabaseAndSchema);

            using (var unitOfWork = new XPUnitOfWork(dataLayer))
            {
                var hpn = unitOfWork.CreateEntity<HPN>();
                hpn.PositionsNummer = "X0501";
                hpn.Bezeichnung = "Krankengymnastik";
                Assert.False(((INotifyDataErrorInfo)hpn).HasErrors);
                unitOfWork.CommitChanges();

                // Re-saving the stored entry passes; it is excluded by its identity.
                hpn.Bezeichnung = "KG";
                Assert.Empty(((INotifyDataErrorInfo)hpn).GetErrors(nameof(HPN.PositionsNummer)).Cast<object>());
            }

            using (var unitOfWork = new XPUnitOfWork(dataLayer))
            {
                var second = unitOfWork.CreateEntity<HPN>();
                second.Bezeichnung = "Doppelt";
                second.PositionsNummer = "X0501";

                var errors = ((INotifyDataErrorInfo)second).GetErrors(nameof(HPN.PositionsNummer)).Cast<object>().Select(e => e.ToString());
                Assert.Contains(errors, e => e.Contains("Es existiert bereits eine HPN mit der Positionsnummer 'X0501'."));

                second.PositionsNummer = "X0502";
                Assert.False(((INotifyDataErrorInfo)second).HasErrors);
            }
        }

        [Fact]
        public void A_search_word_needs_a_letter_or_digit_and_is_mapped_once_per_position()
        {
            var dataLayer = InMemoryConnectionHelper.GetInMemoryDataLayer(new[] { typeof(HPN), typeof(HPNSuchwortMapping), typeof(HPNSuchwort) }, AutoCreateOption.DatabaseAndSchema);

            using (var unitOfWork = new XPUnitOfWork(dataLayer))
            {
                var word = unitOfWork.CreateEntity<HPNSuchwort>();
                word.Suchwort = "--";
                Assert.Contains(((INotifyDataErrorInfo)word).GetErrors(nameof(HPNSuchwort.Suchwort)).Cast<object>(), e => e.ToString().Contains("Das Suchwort '--' enthält ungültige Zeichen."));
                word.Suchwort = "KG";
                Assert.False(((INotifyDataErrorInfo)word).HasErrors);

                var hpn = unitOfWork.CreateEntity<HPN>();
                hpn.PositionsNummer = "X0501";
                hpn.Suchworte.Add(new HPNSuchwortMapping(unitOfWork) { Suchwort = word });
                // Also for another form; the word is chosen on the position's new mapping.
                var twice = new HPNSuchwortMapping(unitOfWork) { Muster = Muster.Muster14 };
                hpn.Suchworte.Add(twice);
                twice.Suchwort = word;

                Assert.Contains(((INotifyDataErrorInfo)twice).GetErrors(nameof(HPNSuchwortMapping.Suchwort)).Cast<object>(), e => e.ToString().Contains("Das Suchwort 'KG' wurde der Positionsnummer 'X0501' bereits zugeordnet."));
            }
        }
    }

    public class StammdatendienstTests
    {
        [Fact]
        public void A_search_term_returns_the_best_positions_of_the_form_and_is_logged()
        {
            int port = FreePort.Get();

            // The client routes XPO's default sessions through itself; they are given back afterwards.
            IDataLayer defaultDataLayer = XpoDefault.DataLayer;
            Session defaultSession = XpoDefault.Session;
            IObjectLayer defaultObjectLayer = XpoDefault.ObjectLayer;
            ServiceHost host = StammdatendienstService.Open(port);
            var client = new StammdatendienstServiceClient(new InstanceContext(new ConsoleCallbackHandler()), ObjectServiceHost.CreateBinding(),
                new EndpointAddress($"net.tcp://127.0.0.1:{port}/StammdatendienstService/IStammdatendienstService"));
            try
            {
                // No credentials, as 031 creates the client: the stand-in takes the login of this machine's user.
                var service = client.GetChannel<IStammdatendienstService>();

                // Seeded words (HPNStammdatenAssistent): KG high for X0501, normal for X0710 and X0711; BOBATH high for X0710.
                Assert.Equal(new[] { "X0501" }, service.SucheHPN("KG", Muster.Muster13).Result);
                Assert.Equal(new[] { "X0710" }, service.SucheHPN("kg Bobath", Muster.Muster13).Result);
                Assert.Empty(service.SucheHPN("KG", Muster.Muster14).Result);

                using (var unitOfWork = client.GetClientUnitOfWork())
                {
                    var logged = new XPQuery<HPNSuchanfrage>(unitOfWork).Where(request => request.Suchbegriff == "kg Bobath").ToList().Single();
                    Assert.Equal(("00000", "00000" + Environment.UserName, "X0710", 1), (logged.RegistrierNummer, logged.BenutzerName, logged.Ergebnis, logged.ErgebnisAnzahl));
                }
            }
            finally
            {
                client.Abort();
                host.Abort();
                XpoDefault.DataLayer = defaultDataLayer;
                XpoDefault.Session = defaultSession;
                XpoDefault.ObjectLayer = defaultObjectLayer;
            }
        }
    }
}
