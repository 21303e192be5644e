using System;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// Statutory co-payment per unit price: 15 % for service days up to 2003-12-31, 10 % after,
    /// none for minors, exempted periods, pregnancy, reports, or travel items in social homes.
    /// </summary>
    public class CoPaymentTests
    {
        private static readonly DateTime Adult = new DateTime(1960, 5, 1);

        private static decimal CoPayment(string day, DateTime birthday, ItemType itemType = ItemType.Prior,
            DateTime? exemptFrom = null, DateTime? exemptUntil = null, bool socialHome = false, bool pregnancy = false)
        {
            return _InsuranceInvoiceCase.BerechneZuzahlung(33.30m, DateTime.Parse(day), true, itemType, birthday,
                exemptFrom, exemptUntil, socialHome, pregnancy);
        }

        [Theory]
        [InlineData("2003-12-31", 5.00)]
        [InlineData("2004-01-01", 3.33)]
        public void Rate_depends_on_the_service_day(string day, double expected)
        {
            // an exemption that has ended
            Assert.Equal((decimal)expected, CoPayment(day, Adult, exemptFrom: new DateTime(2001, 1, 1), exemptUntil: new DateTime(2001, 12, 31)));
        }

        [Fact]
        public void Minors_exempt_periods_pregnancy_and_reports_pay_nothing()
        {
            Assert.Equal(0m, CoPayment("2020-03-01", new DateTime(2005, 1, 1)));
            Assert.Equal(0m, CoPayment("2020-03-01", Adult, exemptFrom: new DateTime(2020, 1, 1), exemptUntil: new DateTime(2020, 12, 31)));
            Assert.Equal(0m, CoPayment("2020-03-01", Adult, pregnancy: true));
            Assert.Equal(0m, CoPayment("2020-03-01", Adult, ItemType.Report));
            Assert.Equal(0m, CoPayment("2020-03-01", Adult, ItemType.HomeVisit, socialHome: true));
            Assert.Equal(3.33m, CoPayment("2020-03-01", Adult, ItemType.HomeVisit));
        }
    }
}
