// Part of the Crystal Reports stand-in: writes lines of text as a plain PDF (A4, Helvetica, 50 lines a page).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CrystalDecisions.CrystalReports.Engine
{
    internal static class PdfText
    {
        private const int LinesPerPage = 50;

        public static byte[] Write(IList<string> lines, bool landscape)
        {
            int width = landscape ? 842 : 595, height = landscape ? 595 : 842;
            var pages = new List<IList<string>>();
            for (int i = 0; i < lines.Count || pages.Count == 0; i += LinesPerPage)
                pages.Add(lines.Skip(i).Take(LinesPerPage).ToList());

            // Objects: 1 catalog, 2 page tree, 3 font, then per page its page object and its content stream.
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => $"{4 + 2 * i} 0 R")) + $"] /Count {pages.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            for (int i = 0; i < pages.Count; i++)
            {
                var content = new StringBuilder($"BT /F1 10 Tf 14 TL 50 {height - 50} Td\n");
                foreach (string line in pages[i])
                    content.Append('(').Append(Escape(line ?? "")).Append(") Tj T*\n");
                content.Append("ET");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {width} {height}] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * i} 0 R >>");
                objects.Add($"<< /Length {Latin1.GetByteCount(content.ToString())} >>\nstream\n{content}\nendstream");
            }

            using (var stream = new MemoryStream())
            {
                var offsets = new List<long>();
                Append(stream, "%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(stream.Position);
                    Append(stream, $"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
                }
                long xref = stream.Position;
                var trailer = new StringBuilder($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
                foreach (long offset in offsets)
                    trailer.Append(offset.ToString("0000000000")).Append(" 00000 n \n");
                trailer.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
                Append(stream, trailer.ToString());
                return stream.ToArray();
            }
        }

        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private static string Escape(string text) => text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");

        private static void Append(Stream stream, string text)
        {
            byte[] bytes = Latin1.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
