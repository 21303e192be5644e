using System;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.PdfViewer;

namespace sytevel.Client.Core.ui.Converters
{
    /// <summary>
    /// Class for return DevExpress PdfPrintPageEventArgsConverter.
    /// </summary>
    /// <seealso cref="DevExpress.Mvvm.UI.EventArgsConverterBase{DevExpress.Xpf.PdfViewer.PdfPrintPageEventArgs}" />
    public class PdfPrintPageEventArgsConverter : EventArgsConverterBase<PdfPrintPageEventArgs>
    {
        /// <summary>
        /// Converts sender and PdfPrintPageEventArgs to the pass through type.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        protected override object Convert(object sender, PdfPrintPageEventArgs args)
        {
            // The args are passed through unchanged, so the handler can work on the page being
            // printed.
            return args; // get processed value
        }
    }

    /// <summary>
    /// Class for return DevExpress PageSetupDialogShowingEventArgsConverter.
    /// </summary>
    /// <seealso cref="DevExpress.Mvvm.UI.EventArgsConverterBase{DevExpress.Xpf.PdfViewer.PageSetupDialogShowingEventArgs}" />
    public class PageSetupDialogShowingEventArgsConverter : EventArgsConverterBase<PageSetupDialogShowingEventArgs>
    {
        /// <summary>
        /// Converts sender and PageSetupDialogShowingEventArgs to the pass through type.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        protected override object Convert(object sender, PageSetupDialogShowingEventArgs args)
        {
            // The args are passed through unchanged, so the handler can change or cancel the page
            // setup dialog before it shows.
            return args; // get processed value
        }
    }
}
