using System;
using System.Linq;

namespace sytevel.Common.Extensions
{
    public static class StringSearchExtensions
    {
        /// <summary>
        /// Prüft, ob einer der <paramref name="values"/> in der Zeichenfolge vorkommt.
        /// </summary>
        public static bool ContainsAny(this string source, string[] values, StringComparison comparisonType)
        {
            return values.Any(value => source.IndexOf(value, comparisonType) >= 0);
        }
    }
}
