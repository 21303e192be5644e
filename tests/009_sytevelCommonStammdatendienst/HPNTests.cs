using System.ComponentModel;
using System.Linq;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Stammdatendienst.Model;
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
    }
}
