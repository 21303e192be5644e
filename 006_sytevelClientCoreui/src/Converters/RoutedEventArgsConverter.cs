using DevExpress.Mvvm.UI;
using System.Windows;

namespace sytevel.Client.Core.ui.Converters
{
    /// <summary>
    /// Class for creating DevExpress EventArgsConverter from RoutedEventArgs.
    /// </summary>
    /// <seealso cref="DevExpress.Mvvm.UI.EventArgsConverterBase{System.Windows.RoutedEventArgs}" />
    public class RoutedEventArgsConverter : EventArgsConverterBase<RoutedEventArgs>
    {
        /// <summary>
        /// Converts sender and RoutedEventArgs to the pass through type.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        protected override object Convert(object sender, RoutedEventArgs args)
        {
            // The event args are passed on unchanged. The view model can read Source or set
            // Handled.
            return args; // get processed value
        }
    }
}
