using System.Drawing;
using System.Windows.Forms;
using BelreTo.Controls;
using Xunit;

namespace sytevel.Tests.BelreTo
{
	public class TwPageViewTests
	{
		private static Bitmap Paint(Control control)
		{
			Bitmap bmp = new Bitmap(control.Width, control.Height);
			control.DrawToBitmap(bmp, new Rectangle(Point.Empty, control.Size));
			return bmp;
		}

		private static int CountWhite(Bitmap bmp, Rectangle area)
		{
			int n = 0;
			for (int x = area.Left; x < area.Right; x++)
				for (int y = area.Top; y < area.Bottom; y++)
					if (bmp.GetPixel(x, y).ToArgb() == Color.White.ToArgb()) n++;
			return n;
		}

		[Fact]
		public void ShowsTitleButtonLoadingAnimationAndFooter()
		{
			using (Form form = new Form { ClientSize = new Size(600, 400) })
			{
				TwPageView page = new TwPageView { Dock = DockStyle.Fill, TitleText = "Scanner", CustomButtonText = "Connect" };
				object sender = null;
				page.OnCustomButtonClick += (s, e) => sender = s;
				form.Controls.Add(page);
				form.Show();

				Button button = Ui.Find<Button>(page, "customButton");
				Assert.Equal("Connect", button.Text);
				button.PerformClick();
				Assert.Same(page, sender);

				// White title text on the header; the dots sit in the middle (x from 270, y 200).
				Rectangle title = new Rectangle(0, 0, 200, 70), dots = new Rectangle(265, 195, 70, 10);
				using (Bitmap bmp = Paint(page))
				{
					Assert.True(CountWhite(bmp, title) > 20);
					Assert.Equal(dots.Width * dots.Height, CountWhite(bmp, dots));
				}
				page.ShowLoadingBar = true;
				using (Bitmap bmp = Paint(page))
				{
					Assert.True(CountWhite(bmp, dots) < dots.Width * dots.Height - 50);
				}
				page.ShowLoadingBar = false;
				using (Bitmap bmp = Paint(page))
				{
					Assert.Equal(dots.Width * dots.Height, CountWhite(bmp, dots));
				}

				Control footer = Ui.Find<Control>(page, "pageViewFooterPanel");
				Assert.True(footer.Visible);
				form.ClientSize = new Size(380, 400); // footer 360 px wide, below its minimum of 400
				Assert.False(footer.Visible);
				form.ClientSize = new Size(600, 400);
				Assert.True(footer.Visible);
			}
		}
	}
}
