using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace sytevel.Client.Core.ui.Converters
{
    /// <summary>
    /// Reads one value out of a validation error text of the form "ErrorType=Warning;ErrorMessage=...":
    /// the part after "GetValueTag=" between two Separators; null when the tag is missing.
    /// </summary>
    public class ErrorContentConverter : IValueConverter
    {
        public string GetValueTag { get; set; }

        public string Separator { get; set; } = ";";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string prefix = GetValueTag + "=";
            return value?.ToString()
                .Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries)
                .Where(part => part.StartsWith(prefix, StringComparison.Ordinal))
                .Select(part => part.Substring(prefix.Length))
                .FirstOrDefault();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
