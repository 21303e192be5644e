using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BelreTo.Controls;
using BelreTo.Data;
using Xunit;

namespace sytevel.Tests.BelreTo
{
	public class TwImagePageViewTests
	{
		private static string SaveRedBlue(string dir, string name, int width, int height)
		{
			// Left half red, right half blue.
			string file = Path.Combine(dir, name);
			using (Bitmap bmp = new Bitmap(width, height))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.Blue);
				g.FillRectangle(Brushes.Red, 0, 0, width / 2, height);
				bmp.Save(file, System.Drawing.Imaging.ImageFormat.Png);
			}
			return file;
		}

		private static bool IsRed(Image image, int x, int y)
		{
			Color c = ((Bitmap)image).GetPixel(x, y);
			return c.R > 200 && c.B < 50;
		}

		[Fact]
		public void LoadsSelectsAddsTransformsAndDeletesImages()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			string wide = SaveRedBlue(dir, "wide.png", 40, 20);
			string tall = SaveRedBlue(dir, "tall.png", 20, 40);
			using (Form form = new Form { ClientSize = new Size(1000, 700) })
			{
				TwImagePageView view = new TwImagePageView { Dock = DockStyle.Fill, EnableImageTransformMenu = true };
				List<int> counts = new List<int>();
				List<IImageInfo> added = null;
				view.OnImageCountChanged += (s, e) => counts.Add(e.ImageCount);
				view.OnAddSelected += (s, e) => added = e.Images;
				form.Controls.Add(view);
				form.Show();

				// What the "Load image files" dialog hands on after OK.
				typeof(TwImagePageView).GetMethod("AddImageDocuments", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { new[] { wide, tall } });
				view.AddImage(new Bitmap(30, 30));
				Control wideTile = Ui.Find<Control>(view, "imageID_0");
				Control tallTile = Ui.Find<Control>(view, "imageID_1");
				Ui.WaitFor(() => wideTile.BackgroundImage.Height == 90 && tallTile.BackgroundImage.Width == 75);
				Assert.Equal(new Size(180, 90), wideTile.BackgroundImage.Size);
				Assert.Equal(new Size(75, 150), tallTile.BackgroundImage.Size);
				Assert.Equal(3, view.ImageCount);

				Ui.Find<Button>(view, "selectAllButton").PerformClick();
				Ui.Find<Button>(view, "customButton").PerformClick();
				Assert.Equal(new[] { wide, tall }, added.GetRange(0, 2).ConvertAll(i => ((FileImageInfo)i).FilePath));
				Assert.Equal(new Size(30, 30), ((BitmapImageInfo)added[2]).Bmp.Size);

				// Transforms turn file tiles into in-memory images; "Add selected" then passes those on.
				Ui.ChooseFromMenu(wideTile, 1); // Rotate Right: the red left half turns to the top
				Assert.Equal(new Size(75, 150), wideTile.BackgroundImage.Size);
				Assert.True(IsRed(wideTile.BackgroundImage, 37, 20));
				Ui.ChooseFromMenu(tallTile, 2); // Mirror Horizontal
				Ui.Find<Button>(view, "customButton").PerformClick();
				Assert.Equal(new[] { new Size(30, 30), new Size(20, 40), new Size(20, 40) }, added.ConvertAll(i => ((BitmapImageInfo)i).Bmp.Size));

				Ui.Click(tallTile);
				Assert.Equal("Selected 1/3", typeof(TwPageView).GetField("StatusText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view));
				Ui.Find<Button>(view, "deleteSelectedButton").PerformClick();
				Assert.Equal(2, view.ImageCount);
				Ui.Find<Button>(view, "deleteAllButton").PerformClick();
				Assert.Equal(0, view.ImageCount);
				Assert.Equal(new[] { 1, 2, 3, 2, 0 }, counts);
			}
			Directory.Delete(dir, true);
		}
	}
}
