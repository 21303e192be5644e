using System;
using Moq;
using sytevel.Common.SYREVAN.Daten.Extensions;
using sytevel.Common.SYREVAN.Daten.Terminplanung;
using Xunit;

namespace sytevel.Tests.TZalravia.Components
{
    public class AppointmentHelperTests
    {
        [Theory]
        [InlineData("FF0000", "00FF00", "#FF0000")]
        [InlineData("", "00FF00", "#00FF00")]
        public void Background_colour_takes_the_primary_colour_else_the_alternative(string primary, string alternative, string expected)
        {
            Assert.Equal(expected, Mock.Of<ITermin>().GetBackgroundColor(primary, alternative));
        }

        [Fact]
        public void Appointment_period_is_shown_from_start_to_end_time()
        {
            var termin = Mock.Of<ITermin>(t => t.StartDateTime == new DateTime(2024, 3, 4, 8, 30, 0) && t.EndDateTime == null);

            Assert.Equal("08:30-", termin.GetDisplayZeitraum());
        }
    }
}
