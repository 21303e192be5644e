using DevExpress.Mvvm.UI;
using System.Windows;

namespace sytevel.Client.Core.ui.Converters
{
    /// <summary>
    /// Class for creating DevExpress EventArgsConverter from DependencyPropertyChangedEventArgs.
    /// </summary>
    /// <seealso cref="DevExpress.Mvvm.UI.EventArgsConverterBase{System.Windows.DependencyPropertyChangedEventArgs}" />
    public class DependencyPropertyChangedEventArgsConverter : EventArgsConverterBase<DependencyPropertyChangedEventArgs>
    {
        /// <summary>
        /// Converts sender and DependencyPropertyChangedEventArgs to the pass through type.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        protected override object Convert(object sender, DependencyPropertyChangedEventArgs args)
        {
            // DependencyPropertyChangedEventArgs is a struct. It is boxed here, so the view model
            // gets a copy that holds the old and new values.
            return args; // get processed value
        }
    }
}
