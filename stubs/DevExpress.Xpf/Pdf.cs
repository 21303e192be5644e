// Plain stand-in for DevExpress.Pdf, DevExpress.XtraReports and DevExpress.XtraPrinting (DevExpress
// PDF processor, reporting and export engines): a report with named parameters exports itself as a
// one-page PDF listing its name and parameter values; the processor loads a PDF, counts its pages and
// prints one sheet per page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DevExpress.Pdf.Drawing;
using DevExpress.XtraPrinting;

namespace DevExpress.Pdf
{
    public class PdfPrinterSettings
    {
        public PdfPrinterSettings()
        {
            Settings = new PrinterSettings();
        }

        public PrinterSettings Settings { get; private set; }
        public int[] PageNumbers { get; set; }
        public PdfPrintScaleMode ScaleMode { get; set; }
    }

    public class PdfDocumentProcessor
    {
        private byte[] content;

        /// <summary>Number of pages of the loaded document.</summary>
        public int PageCount { get; private set; }

        public void LoadDocument(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                if (stream.CanSeek) stream.Position = 0;
                stream.CopyTo(copy);
                content = copy.ToArray();
            }

            string text = Encoding.ASCII.GetString(content);
            if (!text.StartsWith("%PDF", StringComparison.Ordinal))
            {
                throw new InvalidDataException("The stream does not hold a PDF document.");
            }

            PageCount = Regex.Matches(text, @"/Type\s*/Page(?![a-zA-Z])").Count;
        }

        /// <summary>Prints the pages named in the settings (all when none are named), one sheet each.</summary>
        public void Print(PdfPrinterSettings printerSettings)
        {
            if (content == null)
            {
                throw new InvalidOperationException(Localization.PdfCoreLocalizer.GetString(Localization.PdfCoreStringId.ExceptionDocumentNotOpened));
            }

            var pages = new Queue<int>(printerSettings?.PageNumbers?.Length > 0 ? printerSettings.PageNumbers : Enumerable.Range(1, PageCount).ToArray());
            using (var document = new PrintDocument())
            {
                if (printerSettings != null) document.PrinterSettings = printerSettings.Settings;
                document.PrintPage += (s, e) =>
                {
                    e.Graphics.DrawString($"Seite {pages.Dequeue()}", SystemFonts.DefaultFont, Brushes.Black, e.MarginBounds.Location);
                    e.HasMorePages = pages.Count > 0;
                };
                if (pages.Count > 0) document.Print();
            }
        }
    }
}

namespace DevExpress.Pdf.Drawing
{
    public enum PdfPrintScaleMode
    {
        ActualSize,
        Fit,
        CustomScale
    }
}

namespace DevExpress.Pdf.Localization
{
    public enum PdfCoreStringId
    {
        ExceptionDocumentNotOpened
    }

    public static class PdfCoreLocalizer
    {
        public static string GetString(PdfCoreStringId id)
        {
            switch (id)
            {
                case PdfCoreStringId.ExceptionDocumentNotOpened:
                    return "Es ist kein Dokument geöffnet.";
                default:
                    return id.ToString();
            }
        }
    }
}

namespace DevExpress.XtraPrinting
{
    public enum PdfACompatibility
    {
        None,
        PdfA1b,
        PdfA2b,
        PdfA3b
    }

    public class PdfExportOptions
    {
        public PdfACompatibility PdfACompatibility { get; set; }
    }
}

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter
    {
        public string Name { get; set; }
        public Type Type { get; set; } = typeof(string);
        public object Value { get; set; }
        public string Description { get; set; }
    }

    public class ParameterCollection : IEnumerable<Parameter>
    {
        private readonly List<Parameter> parameters = new List<Parameter>();

        public Parameter this[string name] => parameters.FirstOrDefault(p => p.Name == name);

        public int Count => parameters.Count;

        public void Add(Parameter parameter)
        {
            parameters.Add(parameter);
        }

        public IEnumerator<Parameter> GetEnumerator() => parameters.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace DevExpress.XtraReports.UI
{
    using DevExpress.XtraReports.Parameters;

    /// <summary>A report: its name and parameters; exporting writes them as a one-page PDF.</summary>
    public class XtraReport : Component
    {
        public ParameterCollection Parameters { get; } = new ParameterCollection();
        public bool RequestParameters { get; set; } = true;
        public Color PageColor { get; set; } = Color.White;
        public bool ShowPrintStatusDialog { get; set; } = true;
        public string DisplayName { get; set; }

        public void ExportToPdf(Stream stream, PdfExportOptions options)
        {
            var lines = new List<string> { DisplayName ?? GetType().Name };
            lines.AddRange(Parameters.Select(p => $"{p.Description ?? p.Name}: {Convert.ToString(p.Value, CultureInfo.CurrentCulture)}"));
            var text = new StringBuilder("BT /F1 12 Tf 50 800 Td 14 TL");
            foreach (var line in lines)
            {
                text.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*");
            }

            text.Append(" ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {Encoding.GetEncoding(1252).GetByteCount(text.ToString())} >>\nstream\n{text}\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            var encoding = Encoding.GetEncoding(1252);
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(encoding.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }

            int xref = encoding.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            var bytes = encoding.GetBytes(pdf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
