using System;
using IniParser.Model;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Feiertage;
using sytevel.Common.Core.Feiertage.Enumerations;
using Xunit;

namespace sytevel.Tests.CommonCore
{
    public class HolidayAndIniTests
    {
        [Fact]
        public void Holiday_calendar_follows_the_state()
        {
            var bayern = new Feiertagskalender(Bundesland.Bayern);
            var nrw = new Feiertagskalender(Bundesland.Nordrhein_Westfalen);

            Assert.True(bayern.IsFeiertag(new DateTime(2024, 1, 6)));
            Assert.False(nrw.IsFeiertag(new DateTime(2024, 1, 6)));
            Assert.True(nrw.IsFeiertag(new DateTime(2024, 3, 29)));
            Assert.Equal(Feiertagstyp.Halber_Feiertag, nrw.GetFeiertagstyp(new DateTime(2024, 12, 24)));
            Assert.False(nrw.IsArbeitstag(new DateTime(2024, 4, 1)));
            Assert.Equal(new DateTime(2024, 4, 2), nrw.GetNaechsterArbeitstag(new DateTime(2024, 3, 29)));
        }

        [Theory]
        [InlineData(Bundesland.Mecklenburg_Vorpommern, 2024, false)]
        [InlineData(Bundesland.Berlin, 2018, true)]
        [InlineData(Bundesland.Berlin, 2024, false)]
        public void Womens_day_is_a_holiday_where_and_since_the_state_made_it_one(Bundesland bundesland, int year, bool isWorkday)
        {
            Assert.Equal(isWorkday, new Feiertagskalender(bundesland).IsArbeitstag(new DateTime(year, 3, 8)));
        }

        [Theory]
        [InlineData(2024, 3, 31, 11, 20)]
        [InlineData(2025, 4, 20, 11, 19)]
        public void Easter_and_day_of_prayer_move_with_the_year(int year, int easterMonth, int easterDay, int prayerMonth, int prayerDay)
        {
            var ostern = new DateTime(year, easterMonth, easterDay);

            Assert.Equal(ostern.AddDays(1), Feiertagskalender.GetFeiertag(Bundesland.Hessen, Feiertag.Ostermontag, year));
            Assert.Equal(ostern.AddDays(60), Feiertagskalender.GetFeiertag(Bundesland.Hessen, Feiertag.Fronleichnam, year));
            Assert.Equal(new DateTime(year, prayerMonth, prayerDay), Feiertagskalender.GetFeiertag(Bundesland.Sachsen, Feiertag.Buss_und_Bettag, year));
            Assert.Equal(default(DateTime), Feiertagskalender.GetFeiertag(Bundesland.Hessen, Feiertag.Buss_und_Bettag, year));
        }

        [Fact]
        public void Ini_values_are_written_and_read_typed()
        {
            var ini = new IniData();

            ini.SetValue("Allgemein", "Anzahl", 42);
            ini.SetValue("Allgemein", "Stichtag", new DateTime(2020, 3, 5, 14, 30, 0));
            ini.SetValue("ALLGEMEIN", "Aktiv", true);

            Assert.Equal("20200305", ini.GetValue("allgemein", "Stichtag", string.Empty));
            Assert.Equal(new DateTime(2020, 3, 5), ini.GetValue("Allgemein", "stichtag", DateTime.MinValue));
            Assert.Equal(42, ini.GetValue("Allgemein", "Anzahl", 0));
            Assert.True(ini.GetValue("Allgemein", "Aktiv", false));
            Assert.Equal(7, ini.GetValue("Allgemein", "Fehlt", 7));
        }

        [Theory]
        [InlineData("1", true)]
        [InlineData("0", false)]
        [InlineData("TRUE", true)]
        [InlineData("false", false)]
        [InlineData(".T.", true)]
        [InlineData(".f.", false)]
        public void Ini_booleans_accept_the_legacy_spellings(string text, bool expected)
        {
            var ini = new IniData();
            ini.SetValue("A", "Wert", text);

            Assert.Equal(expected, ini.GetValue("A", "Wert", !expected));
        }

        [Theory]
        [InlineData("ja")]
        [InlineData("")]
        public void Ini_unreadable_values_give_the_default(string text)
        {
            var ini = new IniData();
            ini.SetValue("A", "Wert", text);

            Assert.True(ini.GetValue("A", "Wert", true));
            Assert.Equal(-1, ini.GetValue("A", "Wert", -1));
            Assert.Equal(DateTime.MaxValue, ini.GetValue("A", "Wert", DateTime.MaxValue));
        }
    }
}
