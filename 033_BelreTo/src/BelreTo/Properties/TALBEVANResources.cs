using System.Drawing;
using System.Drawing.Drawing2D;

namespace BelreTo.Properties
{
	/// <summary>
	/// The images of the controls, drawn in code (the assembly carries no image files).
	/// </summary>
	public static class TALBEVANResources
	{
		/// <summary>Placeholder of a tile whose thumbnail is not loaded yet.</summary>
		public static Image NoImage
		{
			get
			{
				Bitmap bmp = new Bitmap(180, 150);
				using (Graphics g = Graphics.FromImage(bmp))
				using (Pen pen = new Pen(Color.Silver, 3))
				{
					g.SmoothingMode = SmoothingMode.AntiAlias;
					g.Clear(Color.White);
					g.DrawRectangle(pen, 60, 45, 60, 60);
					g.DrawLines(pen, new[] { new Point(62, 100), new Point(80, 75), new Point(92, 88), new Point(102, 70), new Point(118, 100) });
					g.DrawEllipse(pen, 70, 54, 10, 10);
				}
				return bmp;
			}
		}

		/// <summary>Icon of the "Load image files" tile.</summary>
		public static Image ImageZoomIn
		{
			get { return DrawAddIcon(Color.FromArgb(112, 112, 112)); }
		}

		/// <summary>Icon of the "Load image files" tile under the mouse.</summary>
		public static Image AddImageButtonHover
		{
			get { return DrawAddIcon(Color.FromArgb(0, 122, 204)); }
		}

		private static Image DrawAddIcon(Color color)
		{
			Bitmap bmp = new Bitmap(48, 48);
			using (Graphics g = Graphics.FromImage(bmp))
			using (Pen pen = new Pen(color, 3))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.DrawEllipse(pen, 2, 2, 43, 43);
				g.DrawLine(pen, 24, 12, 24, 36);
				g.DrawLine(pen, 12, 24, 36, 24);
			}
			return bmp;
		}
	}
}
