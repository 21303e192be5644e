using System;
using System.Drawing;
using System.Windows.Forms;
using BelreTo.Controls;

namespace BelreTo.Example
{
	/// <summary>
	/// Shows a waiting TwPageView beside a TwImagePageView holding a few drawn pages; image files
	/// named on the command line are added as well.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			Form form = new Form { Text = "BelreTo controls", ClientSize = new Size(1280, 800), StartPosition = FormStartPosition.Manual, Location = Point.Empty };
			TwPageView page = new TwPageView { TitleText = "Scanner", CustomButtonText = "Stop waiting", Dock = DockStyle.Left, Width = 440, ShowLoadingBar = true };
			page.OnCustomButtonClick += (s, e) => page.ShowLoadingBar = !page.ShowLoadingBar;

			// TwImagePageView pins itself to 0,0 when filling, so it fills a panel of its own.
			Panel right = new Panel { Dock = DockStyle.Fill };
			TwImagePageView images = new TwImagePageView { TitleText = "Documents", Dock = DockStyle.Fill, EnableImageTransformMenu = true };
			images.OnAddSelected += (s, e) => { page.TitleText = e.Images.Count + " image(s) added"; page.Invalidate(); };
			right.Controls.Add(images);
			form.Controls.Add(right);
			form.Controls.Add(page);

			form.Shown += (s, e) =>
			{
				Color[] colors = { Color.SteelBlue, Color.IndianRed, Color.SeaGreen, Color.DarkOrange };
				for (int i = 0; i < colors.Length; i++)
				{
					images.AddImage(DrawPage(i + 1, colors[i], i % 2 == 0));
				}
				foreach (string file in args)
				{
					images.AddImage(new Bitmap(file));
				}
			};
			Application.Run(form);
		}

		private static Bitmap DrawPage(int number, Color color, bool portrait)
		{
			Bitmap bmp = portrait ? new Bitmap(420, 594) : new Bitmap(594, 420);
			using (Graphics g = Graphics.FromImage(bmp))
			using (Font font = new Font(FontFamily.GenericSansSerif, 40, FontStyle.Bold))
			using (Brush brush = new SolidBrush(color))
			{
				g.Clear(Color.White);
				g.DrawRectangle(Pens.Gray, 0, 0, bmp.Width - 1, bmp.Height - 1);
				g.FillRectangle(brush, 30, 30, bmp.Width - 60, 90);
				g.DrawString("Page " + number, font, Brushes.White, 45, 45);
				for (int y = 160; y < bmp.Height - 40; y += 36)
				{
					g.FillRectangle(Brushes.LightGray, 30, y, bmp.Width - 60 - (y * 7 % 120), 14);
				}
			}
			return bmp;
		}
	}
}
