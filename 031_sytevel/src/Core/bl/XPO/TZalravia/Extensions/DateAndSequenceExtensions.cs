using System;
using System.Collections.Generic;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Month ends of dates and first elements per key, as the invoice cases use them.
    /// </summary>
    public static class DateAndSequenceExtensions
    {
        /// <summary>
        /// The last day of the date's month (without time of day).
        /// </summary>
        public static DateTime EndOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
        }

        /// <summary>
        /// The first element for each key, in the order of the source.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var keys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (keys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
