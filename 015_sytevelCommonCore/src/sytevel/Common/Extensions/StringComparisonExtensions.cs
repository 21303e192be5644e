using System;
using System.Text.RegularExpressions;

namespace sytevel.Common.Extensions
{
    /// <summary>
    /// Text searches with an explicit <see cref="StringComparison"/>, which string lacks on .NET Framework.
    /// </summary>
    public static class StringComparisonExtensions
    {
        /// <summary>
        /// Prüft, ob <paramref name="value"/> in der Zeichenfolge vorkommt.
        /// </summary>
        public static bool Contains(this string source, string value, StringComparison comparisonType)
        {
            return source.IndexOf(value, comparisonType) >= 0;
        }

        /// <summary>
        /// Liefert den Text vor dem ersten Vorkommen von <paramref name="value"/>; kommt er nicht vor,
        /// wird die ganze Zeichenfolge geliefert.
        /// </summary>
        public static string SubstringBefore(this string source, string value, StringComparison comparisonType = StringComparison.Ordinal)
        {
            int index = source.IndexOf(value, comparisonType);
            return index < 0 ? source : source.Substring(0, index);
        }

        /// <summary>
        /// Liefert den Text nach dem ersten Vorkommen von <paramref name="value"/>; kommt er nicht vor,
        /// wird die ganze Zeichenfolge geliefert.
        /// </summary>
        public static string SubstringAfter(this string source, string value, StringComparison comparisonType = StringComparison.Ordinal)
        {
            int index = source.IndexOf(value, comparisonType);
            return index < 0 ? source : source.Substring(index + value.Length);
        }

        /// <summary>
        /// Vergleicht die ganze Zeichenfolge mit einem Suchmuster ('*' beliebig viele Zeichen, '?' genau
        /// ein Zeichen), ohne Beachtung der Groß-/Kleinschreibung.
        /// </summary>
        public static bool MatchPattern(this string source, string pattern)
        {
            if (source == null || pattern == null)
            {
                return false;
            }

            string expression = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(source, expression, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
