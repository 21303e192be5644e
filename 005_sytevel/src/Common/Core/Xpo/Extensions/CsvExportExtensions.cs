using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using sytevel.Common.Core.Xpo.Attributes;

namespace sytevel.Common.Core.Xpo.Extensions
{
    /// <summary>
    /// One CSV line (separated by ';') of an object's properties that carry an export attribute, in the
    /// order of their declaration; values as German readers expect them (dates dd.MM.yyyy, decimal comma).
    /// </summary>
    public static class CsvExportExtensions
    {
        public const string Separator = ";";

        private static readonly CultureInfo culture = CultureInfo.GetCultureInfo("de-DE");

        private static string Format(object value)
        {
            return value is DateTime date ? date.ToString("dd.MM.yyyy") : Convert.ToString(value, culture);
        }

        private static PropertyInfo[] GetExportProperties<TAttribute>(Type type) where TAttribute : ExportAttribute
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<TAttribute>(true) != null)
                .OrderBy(p => p.MetadataToken)
                .ToArray();
        }

        /// <summary>
        /// The values of the exported properties (empty for null).
        /// </summary>
        public static string ToCSV<TAttribute>(this object value) where TAttribute : ExportAttribute
        {
            return string.Join(Separator, GetExportProperties<TAttribute>(value.GetType()).Select(p => Format(p.GetValue(value))));
        }

        /// <summary>
        /// The captions of the exported properties.
        /// </summary>
        public static string ToCSVHeader<TAttribute>(this object value) where TAttribute : ExportAttribute
        {
            return string.Join(Separator, GetExportProperties<TAttribute>(value.GetType()).Select(p => p.GetCustomAttribute<TAttribute>(true).Caption));
        }
    }
}
