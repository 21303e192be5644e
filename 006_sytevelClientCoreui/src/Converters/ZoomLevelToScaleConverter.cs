/*
 * Converter between a percentage zoom level and a scale factor. For example, 150 becomes 1.5 and
 * 1.5 converts back to 150.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace sytevel.Client.Core.ui.Converters
{
    public class ZoomLevelToScaleConverter: IValueConverter
    {
        #region Implementation of IValueConverter

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or zero returns a boxed int 0, not a double. Any value that is not a boxed
            // double throws InvalidCastException.
            if ((value == null) || (((double) value) == 0)) {
                return 0;
            }

            return ((double) value) / 100;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same null and zero rule as Convert. For example, a scale of 0.25 gives 25.
            if ((value == null) || (((double) value) == 0)) {
                return 0;
            }

            return ((double) value) *100;
        }

        #endregion
    }
}
