using System;
using System.Linq;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Daten.Abrechnungsfaelle;
using sytevel.Core.bl.XPO.TZalravia.HM;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using sytevel.Service.SYREVAN.Extensions;
using sytevel.Tests.TZalravia.Part1;
using Xunit;

namespace sytevel.Tests.TZalravia.Components
{
    public class PrescriptionCheckTests
    {
        [Fact]
        public void Chosen_services_become_prior_and_supplementary_positions_and_a_service_without_remedy_is_refused()
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<Remedy>("000100000601", ("UserKey", "KG"));
                database.Insert<Remedy>("000100000602", ("UserKey", "WT"));
                database.Insert<Item>("000100000611", ("UserKey", "KG"), ("Caption", "Krankengymnastik"), ("ItemType", (int)ItemType.Prior), ("Remedy", "000100000601"));
                database.Insert<Item>("000100000612", ("UserKey", "WT"), ("Caption", "Wärmetherapie"), ("ItemType", (int)ItemType.Additional), ("Remedy", "000100000602"));
                database.Insert<Item>("000100000613", ("UserKey", "MT"), ("Caption", "Massage"), ("ItemType", (int)ItemType.Prior));

                using (var unitOfWork = new XPUnitOfWork(database.DataLayer))
                {
                    var assistant = new NewInvoiceCaseAssistant2020(unitOfWork);
                    assistant.Therapiefrequenz = "2";
                    assistant.Heilmittel1.PriceItem = unitOfWork.GetObjectByKey<Item>("000100000611");
                    assistant.Heilmittel1.Quantity = 6;
                    assistant.ErgaenzendesHeilmittel.PriceItem = unitOfWork.GetObjectByKey<Item>("000100000612");
                    assistant.ErgaenzendesHeilmittel.Quantity = 6;

                    var positionen = assistant.ToVerordnungInputType().positionen;

                    Assert.Equal(new[] { "KG VORRANGIG 6 2", "WT ERGAENZEND 6 2" }, positionen.Select(p => $"{p.heilmittel.kurzbezeichnung} {p.heilmittelart} {p.menge} {p.frequenz}"));

                    assistant.Heilmittel2.PriceItem = unitOfWork.GetObjectByKey<Item>("000100000613");
                    Assert.Contains("'MT'", Assert.Throws<InvalidOperationException>(() => assistant.ToVerordnungInputType()).Message);
                }
            }
        }
    }
}
