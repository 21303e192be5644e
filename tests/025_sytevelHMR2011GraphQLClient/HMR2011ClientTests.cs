using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Moq;
using sytevel.Common.Core.CloudService.Interfaces;
using Meldungsstufe = sytevel.Common.Enumerations.Meldungsstufe;
using sytevel.HMR2011.GraphQL.Client;
using Xunit;
using static sytevel.HMR2011.GraphQL.Client.GraphTypes;

namespace sytevel.Tests.HMR
{
    [Collection("HMR server")]
    public class HMR2011ClientTests
    {
        [Fact]
        public void Checks_prescription_against_the_standard_case() => HmrClientDomain.Create<Checks>().Run();

        /// <summary>Runs in the domain of <see cref="HmrClientDomain"/>.</summary>
        public class Checks : MarshalByRefObject
        {
            public void Run() => RunAsync().GetAwaiter().GetResult();

            private static HeilmittelVerordnungInputType Verordnung(Katalogstufe katalogstufe, int menge) => new HeilmittelVerordnungInputType
            {
                id = Guid.NewGuid().ToString(),
                leistungserbringergruppe = Leistungserbringergruppe.PHYSIOTHERAPIE,
                verordnungsgruppe = Verordnungsgruppe.VERTRAGSARZT,
                datum = new DateTime(2020, 6, 2),
                geburtsdatum = new DateTime(1960, 5, 17),
                katalogstufe = katalogstufe,
                indikation = "WS1",
                iCD10 = new List<string> { "M54.5" },
                positionen = new List<VerordnungspositionInputType>
                {
                    new VerordnungspositionInputType { menge = menge, heilmittel = new HeilmittelInputType { kurzbezeichnung = "KG" }, heilmittelart = Heilmittelart.VORRANGIG }
                },
                genehmigungsart = Genehmigungsart.KEINE
            };

            private static async Task RunAsync()
            {
                var account = Mock.Of<IAccountInfo>(a => a.Registration == "12345");
                var regelfall = new List<HeilmittelVerordnungInputType> { Verordnung(Katalogstufe.ERSTVERORDNUNG, 6), Verordnung(Katalogstufe.FOLGEVERORDNUNG, 6) };

                Assert.True(HMR2011Client.UseLegacyMode());
                Assert.True((await HMR2011Client.PruefeVerordnungAsync(account, Verordnung(Katalogstufe.FOLGEVERORDNUNG, 6), regelfall)).IsGueltig);

                regelfall.Add(Verordnung(Katalogstufe.FOLGEVERORDNUNG, 6));
                var ergebnis = await HMR2011Client.PruefeVerordnungAsync(account, Verordnung(Katalogstufe.FOLGEVERORDNUNG, 6), regelfall);
                Assert.False(ergebnis.IsGueltig);
                Assert.Equal(Meldungsstufe.Fehler, ergebnis.Meldungen.Single().Meldungsstufe);
                Assert.True((await HMR2011Client.PruefeVerordnungAsync(account, Verordnung(Katalogstufe.AUSSERHALB_DES_REGELFALLS, 6), regelfall)).IsGueltig);
            }
        }
    }
}
