using DevExpress.Mvvm.UI;
using System.Windows.Input;

namespace sytevel.Client.Core.ui.Converters
{
    /// <summary>
    /// Class for creating DevExpress EventArgsConverter from KeyEventArgs.
    /// </summary>
    /// <seealso cref="DevExpress.Mvvm.UI.EventArgsConverterBase{System.Windows.Input.KeyEventArgs}" />
    public class KeyEventArgsConverter : EventArgsConverterBase<KeyEventArgs>
    {
        /// <summary>
        /// Converts sender and KeyEventArgs to the pass through type.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        /// <returns>A KeyEventArgs object.</returns>
        protected override object Convert(object sender, KeyEventArgs args)
        {
            // The event args are passed on unchanged, so the view model can read the key and set
            // Handled.
            return args; // get processed value
        }
    }
}
