using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Moq;
using sytevel.Common.Core.CloudService.Interfaces;
using Meldungsstufe = sytevel.Common.Enumerations.Meldungsstufe;
using sytevel.HMR2020.GraphQL.Client;
using Xunit;
using static sytevel.HMR2020.GraphQL.Client.GraphTypes;

namespace sytevel.Tests.HMR
{
    [Collection("HMR server")]
    public class HMR2020ClientTests
    {
        [Fact]
        public void Checks_prescription_long_term_need_and_dates_and_lists_diagnosis_groups() => HmrClientDomain.Create<Checks>().Run();

        /// <summary>Runs in the domain of <see cref="HmrClientDomain"/>.</summary>
        public class Checks : MarshalByRefObject
        {
            public void Run() => RunAsync().GetAwaiter().GetResult();

            private static HeilmittelVerordnungInputType Verordnung(string diagnosegruppe, string icd10, int menge, params int[] tageNachDatum) => new HeilmittelVerordnungInputType
            {
                id = Guid.NewGuid().ToString(),
                heilmittelbereich = Heilmittelbereich.PHYSIOTHERAPIE,
                verordnungsart = Verordnungsart.ERSTVERORDNUNG,
                verordnungsbesonderheit = Verordnungsbesonderheit.KEINE,
                datum = new DateTime(2021, 3, 1),
                geburtsdatum = new DateTime(1960, 5, 17),
                arztnummer = "123456789",
                iCD10 = new List<string> { icd10 },
                diagnosegruppe = diagnosegruppe,
                leitsymptomatiken = new List<Leitsymptomatik> { Leitsymptomatik.A },
                genehmigungsart = Genehmigungsart.KEINE,
                positionen = new List<VerordnungspositionInputType>
                {
                    new VerordnungspositionInputType { menge = menge, heilmittel = new HeilmittelInputType { kurzbezeichnung = "KG" }, heilmittelart = Heilmittelart.VORRANGIG }
                },
                nachweise = tageNachDatum.Select(t => new EinzelfallnachweisInputType { termin = new DateTime(2021, 3, 1).AddDays(t), faktor = 1 }).ToList()
            };

            private static async Task RunAsync()
            {
                var account = Mock.Of<IAccountInfo>(a => a.Registration == "12345");
                var fall = new[] { Verordnung("WS", "M54.5", 6), Verordnung("WS", "M54.5", 6) };

                Assert.Equal(new DateTime(2021, 1, 1), HMR2020Client.GueltigAb);
                Assert.True((await HMR2020Client.PruefeVerordnungAsync(account, Verordnung("WS", "M54.5", 6), fall)).IsGueltig);
                var zuViel = await HMR2020Client.PruefeVerordnungAsync(account, Verordnung("WS", "M54.5", 8), fall);
                Assert.False(zuViel.IsGueltig);
                Assert.Contains(zuViel.Meldungen, m => m.Meldungsstufe == Meldungsstufe.Fehler && m.Text.Contains("Höchstmenge"));
                Assert.Contains(zuViel.Meldungen, m => m.Meldungsstufe == Meldungsstufe.Warnung && m.Text.Contains("orientierende"));

                Assert.True(await HMR2020Client.IsLangfristigerHeilmittelbedarfAsync(account, Verordnung("ZN", "G35.0", 10)));
                Assert.False(await HMR2020Client.IsLangfristigerHeilmittelbedarfAsync(account, Verordnung("WS", "M54.5", 6)));

                Assert.True((await HMR2020Client.PruefeBehandlungstermineAsync(account, Verordnung("WS", "M54.5", 6, 3, 7, 14))).IsGueltig);
                var luecke = await HMR2020Client.PruefeBehandlungstermineAsync(account, Verordnung("WS", "M54.5", 6, 3, 30));
                Assert.Contains("mehr als 14 Tage", luecke.Meldungen.Single().Text);

                var gruppen = await HMR2020Client.GetDiagnosegruppenAsync(account);
                Assert.Equal("P", gruppen.Single(g => g.Kennung == "WS").Buch);
            }
        }
    }
}
