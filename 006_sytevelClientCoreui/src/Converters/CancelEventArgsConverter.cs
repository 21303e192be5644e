using DevExpress.Mvvm.UI;
using System.ComponentModel;

namespace sytevel.Client.Core.ui.Converters
{
    /// <summary>
    /// Class for creating DevExpress EventArgsConverter from CancelEventArgs.
    /// </summary>
    /// <seealso cref="DevExpress.Mvvm.UI.EventArgsConverterBase{System.ComponentModel.CancelEventArgs}" />
    public class CancelEventArgsConverter : EventArgsConverterBase<CancelEventArgs>
    {
        /// <summary>
        /// Converts sender and CancelEventArgs to the pass through type.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        /// <returns>A CancelEventArgs object.</returns>
        protected override object Convert(object sender, CancelEventArgs args)
        {
            // The event args are passed on unchanged, so the view model can set Cancel and stop
            // the operation that raised the event.
            return args; // get processed value
        }
    }
}
