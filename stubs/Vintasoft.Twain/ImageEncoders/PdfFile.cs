// Stand-in for the Vintasoft.Twain SDK: writes scanned pages into a PDF, one page per image.
// A page for an existing PDF (one written here) is added as an incremental update: the new
// objects, a new page tree and a new cross-reference section are appended to the file.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Vintasoft.Twain.ImageEncoders.JpegEncoder;

namespace Vintasoft.Twain.ImageEncoders.PdfEncoder
{
    public class PdfDocumentInfo
    {
        public string Creator { get; set; }
    }

    internal static class PdfFile
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        internal static void SavePage(string filename, Bitmap bitmap, PixelType pixelType, TwainPdfEncoderSettings settings, bool append)
        {
            var pdf = new MemoryStream();
            var offsets = new System.Collections.Generic.SortedDictionary<int, long>();
            int pagesObject, firstNew, size, root, info;
            string kids, tail;

            if (append)
            {
                byte[] existing = File.ReadAllBytes(filename);
                string text = Latin1.GetString(existing);
                string trailer = text.Substring(text.LastIndexOf("trailer", StringComparison.Ordinal));
                size = int.Parse(Regex.Match(trailer, @"/Size (\d+)").Groups[1].Value);
                root = int.Parse(Regex.Match(trailer, @"/Root (\d+) 0 R").Groups[1].Value);
                info = int.Parse(Regex.Match(trailer, @"/Info (\d+) 0 R").Groups[1].Value);
                long previousXref = long.Parse(Regex.Match(trailer, @"startxref\s+(\d+)").Groups[1].Value);
                pagesObject = int.Parse(Regex.Match(LastObject(text, root), @"/Pages (\d+) 0 R").Groups[1].Value);
                kids = Regex.Match(LastObject(text, pagesObject), @"/Kids \[([^\]]*)\]").Groups[1].Value.Trim() + " ";
                tail = " /Prev " + previousXref;
                pdf.Write(existing, 0, existing.Length);
                firstNew = size;
            }
            else
            {
                Add(pdf, "%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
                root = 1; pagesObject = 2; info = 3; firstNew = 4; kids = ""; tail = "";
                offsets[root] = pdf.Length;
                Add(pdf, "1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
                offsets[info] = pdf.Length;
                Add(pdf, "3 0 obj\n<< /Creator (" + Escape(settings.PdfDocumentInfo.Creator ?? "") + ") >>\nendobj\n");
            }

            int page = firstNew, image = firstNew + 1, content = firstNew + 2;
            size = firstNew + 3;
            kids += page + " 0 R";
            offsets[pagesObject] = pdf.Length;
            Add(pdf, pagesObject + " 0 obj\n<< /Type /Pages /Kids [" + kids + "] /Count " + Regex.Matches(kids, " 0 R").Count + " >>\nendobj\n");

            float dpiX = bitmap.HorizontalResolution > 0 ? bitmap.HorizontalResolution : 72, dpiY = bitmap.VerticalResolution > 0 ? bitmap.VerticalResolution : 72;
            string width = Number(bitmap.Width * 72f / dpiX), height = Number(bitmap.Height * 72f / dpiY);
            offsets[page] = pdf.Length;
            Add(pdf, page + " 0 obj\n<< /Type /Page /Parent " + pagesObject + " 0 R /MediaBox [0 0 " + width + " " + height + "] /Resources << /XObject << /Im0 "
                + image + " 0 R >> >> /Contents " + content + " 0 R >>\nendobj\n");

            string dictionary;
            byte[] data = ImageData(bitmap, pixelType, settings, out dictionary);
            offsets[image] = pdf.Length;
            Add(pdf, image + " 0 obj\n<< /Type /XObject /Subtype /Image /Width " + bitmap.Width + " /Height " + bitmap.Height + dictionary + " /Length " + data.Length + " >>\nstream\n");
            pdf.Write(data, 0, data.Length);
            Add(pdf, "\nendstream\nendobj\n");

            string draw = "q " + width + " 0 0 " + height + " 0 0 cm /Im0 Do Q";
            offsets[content] = pdf.Length;
            Add(pdf, content + " 0 obj\n<< /Length " + draw.Length + " >>\nstream\n" + draw + "\nendstream\nendobj\n");

            long xref = pdf.Length;
            var table = new StringBuilder("xref\n");
            if (!append) table.Append("0 1\n0000000000 65535 f \n");
            foreach (var run in offsets.Keys.GroupBy(n => n - offsets.Keys.Count(m => m < n)))
            {
                table.Append(run.First() + " " + run.Count() + "\n");
                foreach (int n in run) table.Append(offsets[n].ToString("D10") + " 00000 n \n");
            }
            table.Append("trailer\n<< /Size " + size + " /Root " + root + " 0 R /Info " + info + " 0 R" + tail + " >>\nstartxref\n" + xref + "\n%%EOF\n");
            Add(pdf, table.ToString());

            File.WriteAllBytes(filename, pdf.ToArray());
        }

        /// <summary>The newest body of object n (later versions stand after earlier ones).</summary>
        private static string LastObject(string text, int n)
        {
            int at = text.LastIndexOf("\n" + n + " 0 obj", StringComparison.Ordinal);
            return text.Substring(at, text.IndexOf("endobj", at, StringComparison.Ordinal) - at);
        }

        /// <summary>
        /// The image stream and its dictionary entries. Colour and gray pages go as JPEG under Auto
        /// and Jpeg; everything else is stored with Flate (which also stands for the LZW and CCITT
        /// choices), or raw when Uncompressed is asked; black-and-white pages keep 1 bit per pixel.
        /// </summary>
        private static byte[] ImageData(Bitmap bitmap, PixelType pixelType, TwainPdfEncoderSettings settings, out string dictionary)
        {
            PdfImageCompression compression = settings.PdfImageCompression;
            if (pixelType != PixelType.BW && (compression == PdfImageCompression.Auto || compression == PdfImageCompression.Jpeg))
            {
                dictionary = " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode";
                return JpegFile.Encode(bitmap, settings.JpegQuality);
            }

            int w = bitmap.Width, h = bitmap.Height;
            var data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            var bgr = new byte[data.Stride * h];
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bgr, 0, bgr.Length);
            bitmap.UnlockBits(data);

            byte[] samples;
            if (pixelType == PixelType.BW)
            {
                int rowBytes = (w + 7) / 8;
                samples = new byte[rowBytes * h];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        if (bgr[y * data.Stride + x * 3] >= 128) samples[y * rowBytes + x / 8] |= (byte)(0x80 >> (x % 8));
                dictionary = " /ColorSpace /DeviceGray /BitsPerComponent 1";
            }
            else if (pixelType == PixelType.Gray)
            {
                samples = new byte[w * h];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++) samples[y * w + x] = bgr[y * data.Stride + x * 3];
                dictionary = " /ColorSpace /DeviceGray /BitsPerComponent 8";
            }
            else
            {
                samples = new byte[w * h * 3];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        for (int c = 0; c < 3; c++) samples[(y * w + x) * 3 + c] = bgr[y * data.Stride + x * 3 + 2 - c];
                dictionary = " /ColorSpace /DeviceRGB /BitsPerComponent 8";
            }
            if (compression == PdfImageCompression.Uncompressed) return samples;
            dictionary += " /Filter /FlateDecode";
            return Zlib(samples);
        }

        private static byte[] Zlib(byte[] samples)
        {
            var output = new MemoryStream();
            output.WriteByte(0x78);
            output.WriteByte(0x9C);
            using (var deflate = new DeflateStream(output, CompressionMode.Compress, true)) deflate.Write(samples, 0, samples.Length);
            uint a = 1, b = 0;
            foreach (byte s in samples) { a = (a + s) % 65521; b = (b + a) % 65521; }
            uint adler = (b << 16) | a;
            for (int shift = 24; shift >= 0; shift -= 8) output.WriteByte((byte)(adler >> shift));
            return output.ToArray();
        }

        private static void Add(Stream stream, string text)
        {
            byte[] bytes = Latin1.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        }

        private static string Number(float value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
}
