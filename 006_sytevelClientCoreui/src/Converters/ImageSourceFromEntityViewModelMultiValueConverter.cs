/*
 * Multi-binding converter that returns an image chosen by a view model method. The converter
 * parameter names the method. It is called with the entity and its result is cast to ImageSource.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;
using sytevel.Client.Core.ui.ViewModel.Interfaces;
using sytevel.Common.Core.Xpo;

namespace sytevel.Client.Core.ui.Converters
{
    public class ImageSourceFromEntityViewModelMultiValueConverter: IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        /// <inheritdoc />
        public virtual object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding must supply exactly two values, view model first and entity second. Any
            // other count returns null.
            if ((values != null) && (values.Length == 2)) {
                IUIViewModel viewModel = values[0] as IUIViewModel;
                IEntity entity = values[1] as IEntity;
                string itemScope = parameter as string;
                if ((viewModel != null) && (entity != null) && !string.IsNullOrEmpty(itemScope)) {
                    // Public and non-public instance methods of the view model's runtime type are
                    // searched. A name that matches nothing gives null.
                    MethodInfo methodInfo =
                        viewModel.GetType().GetMethod(itemScope,
                            BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                    if (methodInfo != null) {
                        // The entity is the only argument. A return value that is not an
                        // ImageSource or null throws InvalidCastException here.
                        return (ImageSource) methodInfo.Invoke(viewModel,
                                   BindingFlags.Public | BindingFlags.InvokeMethod, null,
                                   new object[] {entity},
                                   CultureInfo.InvariantCulture);
                    }
                }
            }

            return null;
        }

        /// <inheritdoc />
        public virtual object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The conversion only goes from view model to image.
            throw new NotSupportedException();
        }

        #endregion
    }
}
