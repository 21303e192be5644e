using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BelreTo.Utils
{
	public static class TwUtil
	{
		private static float dpiScale;

		/// <summary>
		/// Scales a pixel value designed for 96 DPI to the screen's DPI.
		/// </summary>
		public static int GetDPIScaledValue(int value)
		{
			if (dpiScale == 0)
			{
				using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
				{
					dpiScale = g.DpiX / 96f;
				}
			}
			return (int)Math.Round(value * dpiScale);
		}

		/// <summary>
		/// Returns a new image that fits into width x height and keeps the aspect ratio.
		/// </summary>
		public static Image ResizeImageWithAspect(Image image, int width, int height)
		{
			float scale = Math.Min((float)width / image.Width, (float)height / image.Height);
			Bitmap resized = new Bitmap(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
			using (Graphics g = Graphics.FromImage(resized))
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.DrawImage(image, 0, 0, resized.Width, resized.Height);
			}
			return resized;
		}

		/// <summary>
		/// Turns the bitmap in place by a multiple of 90 degrees (positive = clockwise).
		/// </summary>
		public static Bitmap RotateBitmap(Bitmap bitmap, int degrees)
		{
			switch (((degrees % 360) + 360) % 360)
			{
				case 90: bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
				case 180: bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone); break;
				case 270: bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
			}
			return bitmap;
		}
	}
}
