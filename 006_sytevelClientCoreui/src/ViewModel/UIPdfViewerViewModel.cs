/*
 * Shows a PDF held in memory and drives a viewer view through that view's commands. Setting
 * Parameter to a stream, an existing file path or a byte array fills PdfStream, which then becomes
 * DocumentSource for the view to display. Navigation, zoom and print methods forward to commands
 * exposed by View. Their Can methods gate them on DocumentSource, View, CurrentPageNumber,
 * PageCount and the view's zoom state. Printing is routed away from the viewer: PrintPage cancels
 * the viewer's own page output and prints the whole document through a PdfDocumentProcessor, using
 * the printer settings captured when the page setup dialog opened.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Pdf;
using DevExpress.Xpf.PdfViewer;
using sytevel.Client.Core.ui.View;
using sytevel.Common.Extensions;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace sytevel.Client.Core.ui.ViewModel
{
    /// <summary>
    /// Through ViewModelSource.Create the POCO attribute yields a generated subclass in which
    /// virtual properties raise change notifications and public methods become commands, with each
    /// CanX method serving as the CanExecute of X.
    /// </summary>
    [POCOViewModel]
    public class UIPdfViewerViewModel : UIViewModel, IUIPdfViewerViewModel
    {
        #region FACTORY METHODS

        public static UIPdfViewerViewModel Create()
        {
            return ViewModelSource.Create<UIPdfViewerViewModel>();
        }

        #endregion FACTORY METHODS

        #region CONSTRUCTORS

        public UIPdfViewerViewModel()
        {
            // Starts in asynchronous mode; the setter is protected, so only this class or a
            // subclass can turn it off.
            IsAsyncModeEnabled = true;
        }

        #endregion CONSTRUCTORS

        #region PROPERTIES

        /// <summary>
        /// Must be set before any navigation, zoom or print command runs, since those methods call
        /// the view's commands directly.
        /// </summary>
        public virtual IUIPdfViewerView View { get; set; }

        public virtual bool IsPrintingDocument { get; protected set; }

        /// <summary>
        /// Holds the loaded PDF: it is what DocumentSource points at and the source that printing
        /// copies from, and Dispose closes it.
        /// </summary>
        protected Stream PdfStream { get; set; }

        public virtual object DocumentSource { get; protected set; }

        /// <summary>
        /// Gets if the asynchronous document building mode is enabled.
        /// </summary> 
        public virtual bool IsAsyncModeEnabled { get; protected set; }

        public virtual int CurrentPageNumber { get; set; }

        /// <summary>
        /// Stays null until OnPageSetupDialogShowing stores the settings passed to the page setup
        /// dialog; the parameterless PrintDocument prints with whatever is stored here.
        /// </summary>
        protected PdfPrinterSettings PdfPrinterSettings { get; private set; }

        #endregion

        #region PROPERTIES CALCULATED

        /// <summary>
        /// Reads the view's page count only once a document is bound and a view exists; otherwise
        /// it returns 0, which makes CanNextPage, CanLastPage and CanPrintPage false.
        /// </summary>
        public int PageCount
        {
            get
            {
                if (DocumentSource != null && View != null)
                {
                    return View.PageCount;
                }
                else
                { 
                    return 0;
                }
            }
        }

        #endregion

        #region COMMANDS
        /// <summary>
        /// Excluded from automatic command generation, so it is reached only through PrintPage or
        /// direct calls.
        /// </summary>
        [Command(false)]
        public virtual void PrintDocument()
        {
            PrintDocument(PdfPrinterSettings);
        }

        [Command(false)]
        public virtual async void PrintDocument(PdfPrinterSettings pdfPrinterSettings)
        {
            // Works on a stream obtained from CopyAsync rather than on PdfStream, so the stream
            // bound as DocumentSource is not handed to the processor.
            Stream stream = await PdfStream.CopyAsync();

            PdfDocumentProcessor pdfDocumentProcessor = new PdfDocumentProcessor();
            pdfDocumentProcessor.LoadDocument(stream);
            // Prints the whole document in one call, with the given settings deciding printer and
            // paper.
            pdfDocumentProcessor.Print(pdfPrinterSettings);
        }

        #endregion

        #region METHODS

        protected async override void OnParameterChanged()
        {
            base.OnParameterChanged();

            // Branches are tried in order: stream, then a string naming an existing file, then a
            // byte array. Any other parameter, or a string naming no file, leaves PdfStream as it
            // was.
            if (Parameter != null && Parameter.IsInstanceOf(typeof(Stream)))
            {
                // Stores the result of CopyAsync, not the caller's stream.
                PdfStream = await (Parameter as Stream).CopyAsync();
            }
            else if (Parameter != null && Parameter.IsInstanceOf(typeof(String)) && File.Exists(Parameter as String))
            {
                string filename = (String)Parameter;
                PdfStream = new MemoryStream();

                // The file is opened read-only and closed as soon as its contents have been turned
                // into PdfStream.
                using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    PdfStream = await fileStream.CopyAsync();
                }
            }
            else if (Parameter != null && Parameter.GetType() == typeof(byte[]))
            {
                byte[] byteArray = Parameter as byte[];
                // Wraps the array directly in a MemoryStream, with no awaited step.
                PdfStream = new MemoryStream(byteArray);
            }

            // Also runs when no branch matched, so an earlier PdfStream is bound again as
            // DocumentSource.
            if (PdfStream != null)
            {
                DocumentSource = PdfStream;
            }

        }

        public virtual void PrintPage(DevExpress.Xpf.PdfViewer.PdfPrintPageEventArgs e)
        {
            // Cancelling the viewer's page-by-page printing and reporting no more pages stops the
            // viewer's own output. The whole document is then printed once via PrintDocument,
            // between the OnPrinting and OnPrinted hooks.
            e.HasMorePages = false;
            e.Cancel = true;

            OnPrinting();
            PrintDocument();
            OnPrinted();
        }

        public virtual bool CanPrintPage( DevExpress.Xpf.PdfViewer.PdfPrintPageEventArgs e )
        {
            // Printing needs a bound document and at least one page; PageCount is 0 when View is
            // missing.
            if( DocumentSource != null && PageCount > 0 ){
                return true;
            }else{
                return false;
            }
        }

        public virtual void OnPageSetupDialogShowing( PdfPrinterSettings pdfPrinterSettings )
        {
            // Kept for the parameterless PrintDocument, which PrintPage uses.
            PdfPrinterSettings = pdfPrinterSettings;

            // Picks the first A4 paper size the printer lists; if the printer offers none, the
            // default paper size is left unchanged.
            var paperSize = pdfPrinterSettings.Settings.PaperSizes.Cast<PaperSize>().AsQueryable().Where(ps => ps.Kind == PaperKind.A4).FirstOrDefault();
            if (paperSize != null)
            {
                PdfPrinterSettings.Settings.DefaultPageSettings.PaperSize = paperSize;
            }
        }

        public virtual void PageSetupDialogShowing( DevExpress.Xpf.PdfViewer.PageSetupDialogShowingEventArgs e )
        {
            OnPageSetupDialogShowing( e.PrinterSettings );
        }

        public virtual void Print()
        {
            // Delegates to the view's extended print command; CanPrint checks that same command's
            // CanExecute.
            View.PrintDocumentExtendedCommand.Execute( null );
        }
        public bool CanPrint()
        {
            if( DocumentSource != null && View != null && View.PrintDocumentExtendedCommand.CanExecute( null ) ){
                return true;
            }else{
                return false;
            }
        }

        /// <summary>
        /// Empty hooks that PrintPage calls just before and just after printing, for subclasses to
        /// override.
        /// </summary>
        protected virtual void OnPrinting()
        {
        }

        protected virtual void OnPrinted()
        {
        }

        public void FirstPage()
        {
            View.FirstPageCommand.Execute( null );
        }

        public bool CanFirstPage()
        {
            // With CurrentPageNumber at 1 or at its default of 0, both going to the first page and
            // going back are disabled.
            if( CurrentPageNumber > 1 ){
                return true;
            }else{
                return false;
            }
        }

        public void PreviousPage()
        {
            View.PreviousPageCommand.Execute( null );
        }

        public bool CanPreviousPage()
        {
            if( CurrentPageNumber > 1 ){
                return true;
            }else{
                return false;
            }
        }

        public void NextPage()
        {
            View.NextPageCommand.Execute( null );
        }

        public bool CanNextPage()
        {
            // For a 5-page document, page 5 disables this. With no document or view PageCount is
            // 0, so any CurrentPageNumber of 0 or more disables it.
            if (CurrentPageNumber < PageCount)
            {

                return true;
            }
            else
            {
                return false;
            }
        }

        public void LastPage()
        {
            View.LastPageCommand.Execute( null );
        }

        public bool CanLastPage()
        {
            if (CurrentPageNumber < PageCount)
            {

                return true;
            }
            else
            {
                return false;
            }
        }

        public void ZoomIn()
        {
            View.ZoomInCommand.Execute( null );
        }

        public bool CanZoomIn()
        {
            // Besides the view's own CanExecute, zooming in stops once ZoomFactor reaches 5: 5.0
            // disables it, while 4.9 still allows it.
            if( DocumentSource != null && View != null && View.ZoomInCommand.CanExecute( null ) && View.ZoomFactor < 5 ){
                return true;
            }else{
                return false;
            }          
        }

        public void ZoomOut()
        {
            View.ZoomOutCommand.Execute( null );
        }
        public bool CanZoomOut()
        {
            // Zooming out stops once ZoomFactor drops to 0.1 or below.
            if( DocumentSource != null && View != null && View.ZoomOutCommand.CanExecute( null ) && View.ZoomFactor > 0.1){
                return true;
            }else{
                return false;
            }
        }

        public void FitToVisible()
        {
            // The target zoom mode is passed as the command parameter; CanFitToVisible disables
            // this while the view is already in that mode.
            View.SetZoomModeCommand.Execute( DevExpress.Xpf.DocumentViewer.ZoomMode.FitToVisible );
        }

        public bool CanFitToVisible()
        {
            if( DocumentSource != null && View != null && View.SetZoomModeCommand.CanExecute( null ) && View.ZoomMode != DevExpress.Xpf.DocumentViewer.ZoomMode.FitToVisible ){
                return true;
            }else{
                return false;
            }
        }

        public void PageLevel()
        {
            View.SetZoomModeCommand.Execute( DevExpress.Xpf.DocumentViewer.ZoomMode.PageLevel );
        }

        public bool CanPageLevel()
        {
            // Unlike CanFitToVisible, this checks neither DocumentSource nor the command's
            // CanExecute, only that the view is not already at page level.
            if( View != null && View.ZoomMode != DevExpress.Xpf.DocumentViewer.ZoomMode.PageLevel ){
                return true;
            }else{
                return false;
            }
        }

        public void ActualSize()
        {
            View.SetZoomModeCommand.Execute( DevExpress.Xpf.DocumentViewer.ZoomMode.ActualSize );
        }

        public bool CanActualSize()
        {
            if( View != null && View.ZoomMode != DevExpress.Xpf.DocumentViewer.ZoomMode.ActualSize ){
                return true;
            }else{
                return false;
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            // Closes the stream that DocumentSource refers to, after the base cleanup.
            if (PdfStream != null)
            {
                PdfStream.Close();
            }
        }
        #endregion METHODS
    }

}
