using DevExpress.Mvvm.UI;
using System.Windows.Input;

namespace sytevel.Client.Core.ui.Converters
{
    /// <summary>
    /// Class for creating DevExpress EventArgsConverter from MouseButtonEventArgs.
    /// </summary>
    /// <seealso cref="DevExpress.Mvvm.UI.EventArgsConverterBase{System.Windows.Input.MouseButtonEventArgs}" />
    public class MouseButtonEventArgsConverter : EventArgsConverterBase<MouseButtonEventArgs>
    {
        /// <summary>
        /// Converts sender and MouseButtonEventArgs to the pass through type.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        /// <returns>A MouseButtonEventArgs object.</returns>
        protected override object Convert(object sender, MouseButtonEventArgs args)
        {
            // The event args are passed on unchanged, so the view model can read the button, the
            // click count and the position.
            return args; // get processed value
        }
    }
}
