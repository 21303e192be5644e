using System.Drawing;
using BelreTo.Interface;

namespace BelreTo.Data
{
	/// <summary>
	/// An image of the page view: a bitmap, or a file/PDF page it comes from.
	/// </summary>
	public class TwImage
	{
		public TwImage(Bitmap bmp, IPdfPrint pdfPrint, string filePath, int pageNum)
		{
			Bmp = bmp;
			PdfPrint = pdfPrint;
			FilePath = filePath;
			PageNum = pageNum;
		}

		public Bitmap Bmp { get; private set; }
		public IPdfPrint PdfPrint { get; private set; }
		public string FilePath { get; private set; }
		public int PageNum { get; private set; }
	}
}
