using System;
using sytevel.Common.Enumerations;
using Xunit;

namespace sytevel.Tests.Enumerations
{
    public class SteuerschluesselTests
    {
        [Theory]
        [InlineData(Steuerschluessel.voll, "2020-06-30", 19)]
        [InlineData(Steuerschluessel.voll, "2020-07-01", 16)]
        [InlineData(Steuerschluessel.ermaessigt, "2020-07-01", 5)]
        [InlineData(Steuerschluessel.ermaessigt, "2020-12-31", 5)]
        [InlineData(Steuerschluessel.voll, "2020-12-31T15:30:00", 16)]
        [InlineData(Steuerschluessel.ermaessigt, "2021-01-01", 7)]
        [InlineData(Steuerschluessel.voll, "2021-01-01", 19)]
        [InlineData(Steuerschluessel.keine, "2020-08-01", 0)]
        public void GetSteuersatz_by_date(Steuerschluessel schluessel, string datum, double satz)
        {
            Assert.Equal(satz, schluessel.GetSteuersatz(DateTime.Parse(datum, System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
