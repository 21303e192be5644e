using System;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden für ein <see cref="System.DateTime"/> Objekt.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Liefert den Montag (00:00 Uhr) der Woche, in der das Datum liegt; der Sonntag gehört
        /// zur vorangehenden Woche.
        /// </summary>
        /// <param name="datum">Datum.</param>
        /// <returns>Wochenbeginn.</returns>
        public static DateTime BeginOfWeek(this DateTime datum)
        {
            int offset = ((int)datum.DayOfWeek + 6) % 7;
            return datum.Date.AddDays(-offset);
        }
    }
}
