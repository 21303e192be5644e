// Plain stand-in for DevExpress.Xpf.PdfViewer, DevExpress.Xpf.DocumentViewer and
// DevExpress.Xpf.Printing (DevExpress WPF PDF viewer and print preview): the viewer loads the PDF
// given as DocumentSource (stream, file path or bytes), tracks page number and zoom through its
// commands and prints through the PDF processor; the preview control holds a report and its
// parameter panel, with the members the WPF parts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Pdf;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.DocumentViewer;
using DevExpress.Xpf.PdfViewer.Extensions;
using DevExpress.Xpf.PdfViewer.Themes;

namespace DevExpress.Xpf.DocumentViewer
{
    public enum ZoomMode
    {
        Custom,
        ActualSize,
        FitToWidth,
        FitToVisible,
        PageLevel
    }

    /// <summary>The commands a document viewer offers to its toolbar.</summary>
    public class CommandProvider
    {
    }
}

namespace DevExpress.Xpf.PdfViewer
{
    public interface IPdfDocument
    {
        bool IsLoaded { get; }
        IEnumerable<int> Pages { get; }
    }

    public class PdfDocumentViewModel : IPdfDocument
    {
        public PdfDocumentViewModel(PdfDocumentProcessor processor)
        {
            Processor = processor;
        }

        public PdfDocumentProcessor Processor { get; private set; }
        public bool IsLoaded => Processor != null;
        public IEnumerable<int> Pages => Enumerable.Range(1, Processor?.PageCount ?? 0);
    }

    public class PdfPrintDialogViewModel
    {
        public PdfPrintDialogViewModel(PdfDocumentViewModel document, string title, PdfPrinterSettings printerSettings)
        {
            Document = document;
            Title = title;
            PrinterSettings = printerSettings;
        }

        public PdfDocumentViewModel Document { get; private set; }
        public string Title { get; private set; }
        public PdfPrinterSettings PrinterSettings { get; private set; }
        public bool EnableToPrint => Document != null && Document.IsLoaded && PrinterSettings != null;
    }

    /// <summary>What the print dialog shows; the OK command receives the inner print view model.</summary>
    public class PrintDialogViewModel : IDialogContent
    {
        public PrintDialogViewModel(PdfPrintDialogViewModel model)
        {
            Model = model;
        }

        public PdfPrintDialogViewModel Model { get; private set; }
        object IDialogContent.Model => Model;
    }

    public class PdfDialogService : DialogService
    {
    }

    public class PdfPrintPageEventArgs : EventArgs
    {
        public bool HasMorePages { get; set; }
        public bool Cancel { get; set; }
    }

    public class PageSetupDialogShowingEventArgs : EventArgs
    {
        public PageSetupDialogShowingEventArgs(PdfPrinterSettings printerSettings)
        {
            PrinterSettings = printerSettings;
        }

        public PdfPrinterSettings PrinterSettings { get; private set; }
    }

    public class PdfViewerControl : Control
    {
        public static readonly DependencyProperty DocumentSourceProperty = DependencyProperty.Register(nameof(DocumentSource), typeof(object), typeof(PdfViewerControl),
            new PropertyMetadata(null, (d, e) => ((PdfViewerControl)d).LoadDocument(e.NewValue)));
        public static readonly DependencyProperty CurrentPageNumberProperty = DependencyProperty.Register(nameof(CurrentPageNumber), typeof(int), typeof(PdfViewerControl),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register(nameof(ZoomFactor), typeof(double), typeof(PdfViewerControl), new PropertyMetadata(1d));
        public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register(nameof(ZoomMode), typeof(ZoomMode), typeof(PdfViewerControl), new PropertyMetadata(ZoomMode.ActualSize));

        public PdfViewerControl()
        {
            foreach (PdfViewerThemeKeys key in Enum.GetValues(typeof(PdfViewerThemeKeys)))
            {
                var resourceKey = new PdfViewerThemeKeyExtension { ResourceKey = key, ThemeName = ThemeHelper.GetEditorThemeName(this) };
                Resources[resourceKey] = key == PdfViewerThemeKeys.PageSetupDialogStyle ? (object)new Style(typeof(Window)) : new DataTemplate();
            }

            PreviousPageCommand = new DelegateCommand(() => this.SetPageNumber(CurrentPageNumber - 1), () => CurrentPageNumber > 1);
            NextPageCommand = new DelegateCommand(() => this.SetPageNumber(CurrentPageNumber + 1), () => CurrentPageNumber < PageCount);
            SetPageNumberCommand = new DelegateCommand<int>(page => this.SetPageNumber(page), page => page >= 1 && page <= PageCount);
            ZoomInCommand = new DelegateCommand(() => SetZoom(ZoomFactor * 1.25), () => Document != null);
            ZoomOutCommand = new DelegateCommand(() => SetZoom(ZoomFactor / 1.25), () => Document != null);
            SetZoomFactorCommand = new DelegateCommand<double>(SetZoom, factor => factor > 0);
            SetZoomModeCommand = new DelegateCommand<ZoomMode>(mode => ZoomMode = mode);
            OpenDocumentCommand = new DelegateCommand<string>(path => DocumentSource = path);
            CloseDocumentCommand = new DelegateCommand(() => DocumentSource = null, () => Document != null);
            PrintDocumentCommand = new DelegateCommand(() => Print(new PdfPrinterSettings()), () => Document != null);
            CreateCommandProvider();
        }

        public object DocumentSource { get => GetValue(DocumentSourceProperty); set => SetValue(DocumentSourceProperty, value); }
        public int CurrentPageNumber { get => (int)GetValue(CurrentPageNumberProperty); set => SetValue(CurrentPageNumberProperty, value); }
        public double ZoomFactor { get => (double)GetValue(ZoomFactorProperty); set => SetValue(ZoomFactorProperty, value); }
        public ZoomMode ZoomMode { get => (ZoomMode)GetValue(ZoomModeProperty); set => SetValue(ZoomModeProperty, value); }

        public IPdfDocument Document { get; private set; }
        public int PageCount => Document?.Pages.Count() ?? 0;
        public int MaxPrintingDpi { get; set; }
        public DataTemplate PrintPreviewDialogTemplate { get; set; }

        public ICommand PreviousPageCommand { get; private set; }
        public ICommand NextPageCommand { get; private set; }
        public ICommand CloseDocumentCommand { get; private set; }
        public ICommand OpenDocumentCommand { get; private set; }
        public ICommand PrintDocumentCommand { get; private set; }
        public ICommand SetPageNumberCommand { get; private set; }
        public ICommand SetZoomFactorCommand { get; private set; }
        public ICommand SetZoomModeCommand { get; private set; }
        public ICommand ZoomInCommand { get; private set; }
        public ICommand ZoomOutCommand { get; private set; }

        public virtual void Print(PdfPrinterSettings printerSettings, bool showPrintStatus = true)
        {
            (Document as PdfDocumentViewModel)?.Processor.Print(printerSettings);
        }

        protected virtual CommandProvider CreateCommandProvider()
        {
            return new Internal.PdfCommandProvider();
        }

        protected PdfPrintDialogViewModel CreatePrintViewModel(PdfDocumentViewModel document, string title, PdfPrinterSettings printerSettings)
        {
            return new PdfPrintDialogViewModel(document, title, printerSettings);
        }

        private void SetZoom(double factor)
        {
            ZoomMode = ZoomMode.Custom;
            ZoomFactor = factor;
        }

        private void LoadDocument(object source)
        {
            Document = null;
            Stream stream = source as Stream;
            if (source is string path) stream = File.OpenRead(path);
            if (source is byte[] bytes) stream = new MemoryStream(bytes);
            if (stream != null)
            {
                var processor = new PdfDocumentProcessor();
                processor.LoadDocument(stream);
                if (source is string) stream.Dispose();
                Document = new PdfDocumentViewModel(processor);
            }

            CurrentPageNumber = PageCount > 0 ? 1 : 0;
        }
    }
}

namespace DevExpress.Xpf.PdfViewer.Extensions
{
    public static class PdfViewerControlExtensions
    {
        /// <summary>Shows the page (1 to PageCount; 0 when there are no pages).</summary>
        public static void SetPageNumber(this PdfViewerControl viewer, int pageNumber)
        {
            viewer.CurrentPageNumber = Math.Max(0, Math.Min(pageNumber, viewer.PageCount));
        }
    }
}

namespace DevExpress.Xpf.PdfViewer.Internal
{
    public class PdfCommandProvider : CommandProvider
    {
    }
}

namespace DevExpress.Xpf.PdfViewer.Helpers
{
    public enum PdfViewerStringId
    {
        MenuPrintItemText,
        CmdPrint,
        CmdCancel
    }

    public static class PdfViewerLocalizer
    {
        public static string GetString(PdfViewerStringId id)
        {
            switch (id)
            {
                case PdfViewerStringId.MenuPrintItemText:
                case PdfViewerStringId.CmdPrint:
                    return "Drucken";
                case PdfViewerStringId.CmdCancel:
                    return "Abbrechen";
                default:
                    return id.ToString();
            }
        }
    }
}

namespace DevExpress.Xpf.PdfViewer.Themes
{
    public enum PdfViewerThemeKeys
    {
        PageSetupDialogTemplate,
        PageSetupDialogStyle
    }

    /// <summary>Resource key of a viewer resource in a theme; equal when key and theme are equal.</summary>
    public class PdfViewerThemeKeyExtension : ResourceKey
    {
        public PdfViewerThemeKeys ResourceKey { get; set; }
        public string ThemeName { get; set; }

        public override System.Reflection.Assembly Assembly => typeof(PdfViewerThemeKeyExtension).Assembly;

        public override object ProvideValue(IServiceProvider serviceProvider) => this;

        public override bool Equals(object obj)
        {
            return obj is PdfViewerThemeKeyExtension other && other.ResourceKey == ResourceKey && other.ThemeName == ThemeName;
        }

        public override int GetHashCode()
        {
            return ResourceKey.GetHashCode() ^ (ThemeName?.GetHashCode() ?? 0);
        }
    }
}

namespace DevExpress.Xpf.Printing
{
    using DevExpress.XtraReports.UI;

    public static class PrintHelper
    {
        /// <summary>Prints every page of the report.</summary>
        public static void Print(XtraReport report)
        {
            using (var stream = new MemoryStream())
            {
                report.ExportToPdf(stream, new XtraPrinting.PdfExportOptions());
                stream.Position = 0;
                var processor = new PdfDocumentProcessor();
                processor.LoadDocument(stream);
                processor.Print(new PdfPrinterSettings());
            }
        }
    }

    public class ParameterModel
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ParameterValidationEventArgs : EventArgs
    {
        public ParameterValidationEventArgs(ParameterModel parameterModel)
        {
            ParameterModel = parameterModel;
        }

        public ParameterModel ParameterModel { get; private set; }
    }

    /// <summary>The parameter panel of the preview.</summary>
    public class ReportParametersModel
    {
        public event EventHandler<ParameterValidationEventArgs> Validate;
    }

    public class DocumentPreviewControl : Control
    {
        public static readonly DependencyProperty DocumentSourceProperty = DependencyProperty.Register(nameof(DocumentSource), typeof(object), typeof(DocumentPreviewControl));

        public object DocumentSource { get => GetValue(DocumentSourceProperty); set => SetValue(DocumentSourceProperty, value); }
        public ReportParametersModel ParametersModel { get; } = new ReportParametersModel();
    }
}
