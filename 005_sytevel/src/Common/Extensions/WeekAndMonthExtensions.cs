using System;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Week and month bounds of a date (weeks from Monday to Sunday, as DateTimeExtensions.BeginOfWeek).
    /// </summary>
    public static class WeekAndMonthExtensions
    {
        /// <summary>
        /// The Sunday (00:00) of the date's week.
        /// </summary>
        public static DateTime EndOfWeek(this DateTime datum)
        {
            return datum.BeginOfWeek().AddDays(6);
        }

        /// <summary>
        /// The first day (00:00) of the date's month.
        /// </summary>
        public static DateTime BeginOfMonth(this DateTime datum)
        {
            return new DateTime(datum.Year, datum.Month, 1);
        }
    }
}
