/*
 * Extends the PDF viewer with first-page, last-page and extended print commands, and exposes the
 * inherited viewer commands through IUIPdfViewerView. Whenever the DataContext changes to an
 * IUIPdfViewerViewModel, the control assigns itself as that view model's View. The extended print
 * path resets IsCanceled and requires a loaded document. It then opens a page setup dialog whose
 * print button hands the chosen printer settings to UIPdfViewerViewModel.PrintDocument instead of
 * printing directly. The view model also gets to adjust the settings before the dialog is shown,
 * and CancelCommand only sets IsCanceled.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Pdf;
using DevExpress.Pdf.Drawing;
using DevExpress.Pdf.Localization;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.DocumentViewer;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.PdfViewer;
using DevExpress.Xpf.PdfViewer.Extensions;
using DevExpress.Xpf.PdfViewer.Helpers;
using DevExpress.Xpf.PdfViewer.Internal;
using DevExpress.Xpf.PdfViewer.Themes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace sytevel.Client.Core.ui.Controls {
	public partial class UIPdfViewerControl : PdfViewerControl, View.IUIPdfViewerView {
		/// <summary>
		/// Created on first access by the CancelCommand getter and reused afterwards.
		/// </summary>
		private ICommand cancelCommand;
		/// <summary>
		/// Holds the provider created by the base class, captured in CreateCommandProvider.
		/// </summary>
		private PdfCommandProvider commandProvider;

		public UIPdfViewerControl() : base() {
			// Handled for every later DataContext change, so a replaced view model also receives
			// this control as its View.
			this.DataContextChanged += OnDataContextChanged;
		}

		/// <summary>Prints the current PDF document without showing the print status.</summary>
		public override void Print(PdfPrinterSettings printerSettings, Boolean showPrintStatus = true) {
			// The showPrintStatus argument is ignored; printing always runs without a status
			// display.
			base.Print(printerSettings, false);
		}

		#region #Pdf Commands
		/// <summary>
		/// The three commands exist only after base initialization; bindings evaluated earlier see
		/// null.
		/// </summary>
		protected override void OnInitialized(EventArgs e) {
			base.OnInitialized(e);
			FirstPageCommand = new DelegateCommand(OnFirstPageCommandExecute, OnFirstPageCommandCanExecute);
			LastPageCommand = new DelegateCommand(OnLastPageCommandExecute, OnLastPageCommandCanExecute);
			PrintDocumentExtendedCommand = new DelegateCommand(OnPrintDocumentExtendedCommandExecute, OnPrintDocumentExtendedCommandCanExecute);
		}

		#region FirstPageCommand
		/// <summary>Gets the command to display the first page.</summary>
		public ICommand FirstPageCommand { get; private set; }

		/// <summary>Determines whether the <see cref="FirstPageCommand"/> can be executed.</summary>
		/// <returns><c>true</c> if the <see cref="FirstPageCommand"/> can be executed; <c>false</c> otherwise.</returns>
		public bool OnFirstPageCommandCanExecute() {
			return true;
		}

		/// <summary>Executes the <see cref="FirstPageCommand"/>.</summary>
		public void OnFirstPageCommandExecute() {
			// Page numbers start at 1.
			this.SetPageNumber(1);
		}
		#endregion

		#region LastPageCommand
		/// <summary>Gets the command to display the last page.</summary>
		public ICommand LastPageCommand { get; private set; }

		/// <summary>Determines whether the <see cref="LastPageCommand"/> can be executed.</summary>
		/// <returns><c>true</c> if the <see cref="LastPageCommand"/> can be executed; <c>false</c> otherwise.</returns>
		public bool OnLastPageCommandCanExecute() {
			return true;
		}

		/// <summary>Executes the <see cref="LastPageCommand"/>.</summary>
		public void OnLastPageCommandExecute() {
			// With a 5-page document this moves to page 5.
			this.SetPageNumber(this.PageCount);
		}
		#endregion

		#region PrintDocumentExtendedCommand
		/// <summary>Gets the command to print the current document.</summary>
		public ICommand PrintDocumentExtendedCommand { get; private set; }

		/// <summary>Determines whether the <see cref="PrintDocumentExtendedCommand"/> can be executed.</summary>
		/// <returns><c>true</c> if the <see cref="PrintDocumentExtendedCommand"/> can be executed; <c>false</c> otherwise.</returns>
		public bool OnPrintDocumentExtendedCommandCanExecute() {
			// Return yields false when Document is null, and the && stops Pages from being read in
			// that case. An empty document also cannot be printed.
			return Document.Return(x => x.IsLoaded, () => false) && Document.Pages.Any();
		}

		/// <summary>Executes the <see cref="PrintDocumentExtendedCommand"/>.</summary>
		public void OnPrintDocumentExtendedCommandExecute() {
			// Reset before each run so a cancel from an earlier dialog does not carry over.
			IsCanceled = false;
			// Throws with the localized "document not opened" message when nothing is loaded;
			// PrintInternal then still does nothing for a document without pages.
			CheckOperationAvailability();
			PrintInternal();
		}
		#endregion

		public Boolean IsCanceled { get; private set; }

		private void OnCancel() {
			IsCanceled = true;
		}

		public ICommand CancelCommand {
			get {
				if (cancelCommand == null)
					cancelCommand = new DelegateCommand(OnCancel);
				return cancelCommand;
			}
		}

		private void CheckOperationAvailability() {
			if (!Document.Return(x => x.IsLoaded, () => false))
				throw new InvalidOperationException(PdfCoreLocalizer.GetString(PdfCoreStringId.ExceptionDocumentNotOpened));
		}
		/// <summary>
		/// A null or empty pages argument leaves the page selection to the dialog's settings.
		/// </summary>
		private void PrintInternal(IEnumerable<int> pages = null) {
			if (OnPrintDocumentExtendedCommandCanExecute()) {
				string title = PdfViewerLocalizer.GetString(PdfViewerStringId.MenuPrintItemText);
				PdfDocumentViewModel documentViewModel = (PdfDocumentViewModel)Document;
				// Enabled only while the dialog view model reports EnableToPrint. When the
				// DataContext is not a UIPdfViewerViewModel, executing it prints nothing.
				ICommand printCommand = new DelegateCommand<PdfPrintDialogViewModel>((viewModel) => {
					if (this.DataContext != null && this.DataContext.IsInstanceOf(typeof(ui.ViewModel.UIPdfViewerViewModel))) {
						(this.DataContext as ui.ViewModel.UIPdfViewerViewModel).PrintDocument(viewModel.PrinterSettings);
					}
				}, x => x.EnableToPrint);
				// A template assigned to PrintPreviewDialogTemplate takes precedence over the
				// default page setup dialog.
				var service = TemplateHelper.LoadFromTemplate<DialogService>(PrintPreviewDialogTemplate) ?? CreateDefaultPrintPreviewDialogService();
				AssignableServiceHelper2<PdfViewerControl, DialogService>.DoServiceAction(this, service, x => {
					// The last factory creates fresh printer settings. The converter runs them
					// through UpdatePrinterSettings before wrapping them for the dialog, and the
					// cancel button is bound to CancelCommand.
					x.ShowDialog(printCommand, PdfViewerLocalizer.GetString(PdfViewerStringId.CmdPrint), CancelCommand, PdfViewerLocalizer.GetString(PdfViewerStringId.CmdCancel), title, vm => new PrintDialogViewModel(CreatePrintViewModel(documentViewModel, title, UpdatePrinterSettings((PdfPrinterSettings)vm, pages))), () => new PdfPrinterSettings());
				});
			}
		}
		private PdfPrinterSettings UpdatePrinterSettings(PdfPrinterSettings pdfPrinterSettings, IEnumerable<int> pages) {
			// For pages {2, 3}, PageNumbers becomes [2, 3].
			if (pages != null && pages.Any())
				pdfPrinterSettings.PageNumbers = pages.ToArray();
			// Set before the view model hook runs, so the view model can still change the scale
			// mode.
			pdfPrinterSettings.ScaleMode = PdfPrintScaleMode.ActualSize;
			if (this.DataContext != null && this.DataContext.IsInstanceOf(typeof(ui.ViewModel.IUIPdfViewerViewModel))) {
				(this.DataContext as ui.ViewModel.IUIPdfViewerViewModel).OnPageSetupDialogShowing(pdfPrinterSettings);
			}
			return pdfPrinterSettings;
		}
		/// <summary>
		/// Returns true only when the user confirms with OK.
		/// </summary>
		private Boolean ShowFileReplacingRequest(String path) {
			string title = PdfViewerLocalizer.GetString(PdfViewerStringId.MenuPrintItemText);
			return DXMessageBoxHelper.Show(this, $"Soll die bestehende Datei '{path}' ersetzt werden?", title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
		}
		/// <summary>
		/// The dialog is centered on its owner and takes its view template and style from the
		/// current editor theme; FindResource throws if either resource is missing.
		/// </summary>
		private DialogService CreateDefaultPrintPreviewDialogService() {
			return new PdfDialogService {
				DialogWindowStartupLocation = WindowStartupLocation.CenterOwner,
				ViewTemplate = (DataTemplate)FindResource(new PdfViewerThemeKeyExtension { ResourceKey = PdfViewerThemeKeys.PageSetupDialogTemplate, ThemeName = ThemeHelper.GetEditorThemeName(this) }),
				DialogStyle = (Style)FindResource(new PdfViewerThemeKeyExtension { ResourceKey = PdfViewerThemeKeys.PageSetupDialogStyle, ThemeName = ThemeHelper.GetEditorThemeName(this) }),
			};
		}
		#endregion


		protected override CommandProvider CreateCommandProvider() {
			commandProvider = base.CreateCommandProvider() as PdfCommandProvider;
			return commandProvider;
		}

		#region #Interface implementations of IUIPdfViewerView 
		/// <summary>
		/// These explicit implementations forward the inherited commands and values unchanged, so
		/// the view model reaches them only through the interface.
		/// </summary>
		ICommand View.IUIPdfViewerView.PreviousPageCommand {
			get { return base.PreviousPageCommand; }
		}
		ICommand View.IUIPdfViewerView.NextPageCommand {
			get { return base.NextPageCommand; }
		}
		ICommand View.IUIPdfViewerView.CloseDocumentCommand {
			get { return base.CloseDocumentCommand; }
		}
		ICommand View.IUIPdfViewerView.OpenDocumentCommand {
			get { return base.OpenDocumentCommand; }
		}
		ICommand View.IUIPdfViewerView.PrintDocumentCommand {
			get { return base.PrintDocumentCommand; }
		}
		ICommand View.IUIPdfViewerView.SetPageNumberCommand {
			get { return base.SetPageNumberCommand; }
		}
		ICommand View.IUIPdfViewerView.SetZoomFactorCommand {
			get { return base.SetZoomFactorCommand; }
		}
		ICommand View.IUIPdfViewerView.SetZoomModeCommand {
			get { return base.SetZoomModeCommand; }
		}
		ICommand View.IUIPdfViewerView.ZoomInCommand {
			get { return base.ZoomInCommand; }
		}
		ICommand View.IUIPdfViewerView.ZoomOutCommand {
			get { return base.ZoomOutCommand; }
		}
		int View.IUIPdfViewerView.PageCount {
			get { return base.PageCount; }
		}
		ZoomMode View.IUIPdfViewerView.ZoomMode {
			get { return base.ZoomMode; }
		}
		/// <summary>
		/// Reads and writes pass straight through to the inherited MaxPrintingDpi.
		/// </summary>
		int View.IUIPdfViewerView.MaxPrintingDpi {
			get { return base.MaxPrintingDpi; }
			set { base.MaxPrintingDpi = value; }
		}
		#endregion

		private void OnDataContextChanged(object s, DependencyPropertyChangedEventArgs e) {
			if (this.DataContext != null && this.DataContext.IsInstanceOf(typeof(ui.ViewModel.IUIPdfViewerViewModel))) {
				(this.DataContext as ui.ViewModel.IUIPdfViewerViewModel).View = this as ui.View.IUIPdfViewerView;
			}
		}
	}
}
