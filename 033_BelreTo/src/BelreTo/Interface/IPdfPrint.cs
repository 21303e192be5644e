using System.Drawing;

namespace BelreTo.Interface
{
	/// <summary>
	/// PDF rasteriser handed in by the program that uses TwImagePageView.
	/// </summary>
	public interface IPdfPrint
	{
		int GetNumberOfPages(string file);

		/// <summary>Renders page pageNum (1-based) at xRes x yRes DPI.</summary>
		Bitmap GetBitmapFromPdfPage(string file, int pageNum, int xRes, int yRes);
	}
}
