using sytevel.Common.SYREVAN.TZalravia.Scheduler.Converters;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Converters;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// Value converters of the scheduler tables: colour keys RRGGBB stored as 0x1BBGGRR (int or
    /// decimal text), durations in minutes stored in units of five, numbers and confirmations of
    /// the qualification table as text.
    /// </summary>
    public class ConverterTests
    {
        [Theory]
        [InlineData("AABBCC", 0x1CCBBAA)]
        [InlineData("000000", 0x1000000)]
        public void Colour_key_round_trips_through_the_int_column(string colourKey, int stored)
        {
            var converter = new ColorStringIntValueConverter();

            Assert.Equal(stored, converter.ConvertToStorageType(colourKey));
            Assert.Equal(colourKey, converter.ConvertFromStorageType(stored));
        }

        [Fact]
        public void Colour_key_round_trips_through_the_text_column()
        {
            var converter = new ColorStringIntStringValueConverter();

            object stored = converter.ConvertToStorageType("AABBCC");

            Assert.Equal(0x1CCBBAA.ToString(), stored);
            Assert.Equal("AABBCC", converter.ConvertFromStorageType(stored));
        }

        [Fact]
        public void White_and_empty_keys_are_stored_as_no_colour()
        {
            var converter = new ColorStringIntValueConverter();

            Assert.Equal(0, converter.ConvertToStorageType("FFFFFF"));
            Assert.Equal(0, converter.ConvertToStorageType(""));
        }

        [Fact]
        public void Duration_in_minutes_is_stored_in_five_minute_units()
        {
            var converter = new DurationIntValueConverter();

            Assert.Equal(9, converter.ConvertToStorageType(45));
            Assert.Equal(45, converter.ConvertFromStorageType(9));
        }

        [Fact]
        public void Number_round_trips_through_the_text_column_and_other_text_reads_as_none()
        {
            var converter = new IntStringValueConverter();

            Assert.Equal("42", converter.ConvertToStorageType(42));
            Assert.Equal(42, converter.ConvertFromStorageType("42"));
            Assert.Null(converter.ConvertFromStorageType("4a"));
        }

        [Theory]
        [InlineData(true, "Ja")]
        [InlineData(false, "Nein")]
        public void Confirmation_round_trips_as_ja_or_nein(bool confirmed, string stored)
        {
            var converter = new IsBestaetigtBoolStringValueConverter();

            Assert.Equal(stored, converter.ConvertToStorageType(confirmed));
            Assert.Equal(confirmed, converter.ConvertFromStorageType(stored));
        }
    }
}
