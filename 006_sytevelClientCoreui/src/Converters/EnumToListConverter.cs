using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Common.Extensions;

namespace sytevel.Client.Core.ui.Converters
{
    /// <summary>
    /// Lists the values of an enum property reached from the bound view model. The parameter is a
    /// dotted path such as "Filter.Kind". One way only.
    /// </summary>
    public class EnumToListConverter : IValueConverter
    {
        /// <summary>Converts a value.</summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns <see langword="null" />, the valid null value is used.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IDictionary<Enum, string> retVal = null;

            // Null is returned for every input that cannot be resolved, so the bound list stays
            // empty and no exception is raised.
            if (parameter == null || value == null)
            {
                return retVal;
            }

            if (parameter is string && value.IsInstanceOf(typeof(IUIViewModel)))
            {
                var viewModel = value as IUIViewModel;

                var tempType = viewModel.GetType();
                var parts = ((string)parameter).Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                PropertyInfo property = null;
                foreach (var part in parts)
                {
                    // A path part that is not found is skipped and the path goes on from the
                    // previous type. The result then belongs to the last part that was found.
                    property = tempType.GetProperty(part);
                    if (property != null)
                    {
                        tempType = property.PropertyType;
                    }
                }

                // CreateInstance gives the default value, which is zero, for an enum, and that
                // value is used only to pass the enum type to ToDictionary. A non-enum type with
                // no parameterless constructor makes it throw.
                if (property != null && Activator.CreateInstance(property.PropertyType) is Enum enumType)
                {
                    retVal = enumType.ToDictionary();
                }
            }

            return retVal;
        }

        /// <summary>Converts a value.</summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns <see langword="null" />, the valid null value is used.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
