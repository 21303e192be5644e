using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using sytevel.Common.Enumerations;
using sytevel.Common.Feiertage.Abstractions;
using sytevel.Common.Feiertage.Extensions;
using Xunit;

namespace sytevel.Tests.Feiertage
{
    public class FeiertagskalenderTests
    {
        private static readonly IFeiertagskalender Kalender =
            new ServiceCollection().AddLogging().AddFeiertagsKalender().BuildServiceProvider().GetRequiredService<IFeiertagskalender>();

        [Fact]
        public void Calendar_from_DI_answers_per_state()
        {
            var heiligabend = new DateTime(2024, 12, 24);
            Assert.True(Kalender.IsFeiertag(Bundesland.Bayern, new DateTime(2024, 1, 6)));
            Assert.False(Kalender.IsFeiertag(Bundesland.Berlin, new DateTime(2024, 1, 6)));
            Assert.Equal(Feiertagstyp.Ohne, Kalender.GetFeiertagstyp(Bundesland.Hessen, heiligabend));
            Assert.False(Kalender.IsArbeitstag(Bundesland.Hessen, new DateTime(2024, 12, 25)));
            Assert.Equal(new DateTime(2024, 11, 20), Kalender.GetFeiertag(Bundesland.Sachsen, Feiertag.Buss_und_Bettag, 2024));
        }

        [Fact]
        public void States_keep_their_own_holidays()
        {
            var bayern = Kalender.GetFeiertage(Bundesland.Bayern, 2024).Where(f => f.Feiertagstyp == Feiertagstyp.Feiertag).Select(f => f.Feiertag).ToList();
            var berlin = Kalender.GetFeiertage(Bundesland.Berlin, 2024).Where(f => f.Feiertagstyp == Feiertagstyp.Feiertag).Select(f => f.Feiertag).ToList();

            Assert.Equal(12, bayern.Count);
            Assert.Contains(Feiertag.Fronleichnam, bayern);
            Assert.Contains(Feiertag.Allerheiligen, bayern);
            Assert.DoesNotContain(Feiertag.Internationaler_Frauentag, bayern);
            Assert.Equal(10, berlin.Count);
            Assert.Contains(Feiertag.Internationaler_Frauentag, berlin);
            Assert.DoesNotContain(Feiertag.Reformationstag, berlin);
            Assert.Throws<InvalidOperationException>(() => Kalender.GetFeiertag(Bundesland.Berlin, Feiertag.Fronleichnam, 2024));
        }

        [Theory]
        [InlineData(2024, Feiertag.Karfreitag, "2024-03-29")]
        [InlineData(2024, Feiertag.Pfingstmontag, "2024-05-20")]
        [InlineData(2025, Feiertag.Christi_Himmelfahrt, "2025-05-29")]
        [InlineData(2025, Feiertag.Fronleichnam, "2025-06-19")]
        public void Easter_dependent_holidays(int jahr, Feiertag feiertag, string datum)
        {
            Assert.Equal(DateTime.Parse(datum, System.Globalization.CultureInfo.InvariantCulture), Kalender.GetFeiertag(Bundesland.Nordrhein_Westfalen, feiertag, jahr));
        }

        [Fact]
        public void Next_workday_skips_the_Easter_weekend()
        {
            Assert.Equal(new DateTime(2024, 4, 2), Kalender.GetNaechsterArbeitstag(Bundesland.Hamburg, new DateTime(2024, 3, 29)));
            Assert.Equal(new DateTime(2024, 4, 3), Kalender.GetNaechsterArbeitstag(Bundesland.Hamburg, new DateTime(2024, 4, 3)));
        }
    }
}
