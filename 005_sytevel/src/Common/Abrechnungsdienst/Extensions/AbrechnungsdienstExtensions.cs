/*
 * Date helpers that derive settlement dates from a given day by chaining week and month boundary
 * extensions.
 */
using sytevel.Common.Extensions;
using System;

namespace sytevel.Common.Abrechnungsdienst.Extensions
{
    public static class AbrechnungsdienstExtensions
    {
        public static DateTime GetErsterTagdesAbrechnungsmonats(this DateTime dateTime)
        {
            return dateTime.EndOfWeek().BeginOfMonth().EndOfWeek();
        }

        public static DateTime GetStichtag(this DateTime dateTime)
        {
            // The result lies two days after the start of the week containing the given date.
            return dateTime.BeginOfWeek().AddDays(2);
        }
    }
}
