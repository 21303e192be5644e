using System.Drawing;
using BelreTo.Interface;

namespace BelreTo.Data
{
	/// <summary>
	/// One item passed on by "Add selected": a file, a PDF page or an in-memory bitmap.
	/// </summary>
	public interface IImageInfo
	{
	}

	public class FileImageInfo : IImageInfo
	{
		public string FilePath;
	}

	public class BitmapImageInfo : IImageInfo
	{
		public Bitmap Bmp;
	}

	public class PdfImageInfo : IImageInfo
	{
		public string FilePath;
		/// <summary>1-based page number.</summary>
		public int PageNum;
		public int PDFResolution;

		public PdfImageInfo(IPdfPrint pdfPrint)
		{
			PdfPrint = pdfPrint;
		}

		/// <summary>The rasteriser the page is rendered with.</summary>
		public IPdfPrint PdfPrint { get; private set; }
	}
}
