using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Win32;
using TSScan_Client.Settings;
using TSscan_Client;
using Xunit;

namespace sytevel.Tests.BelreTo
{
	public class TSScanClientTests
	{
		[Fact]
		public void SaveJPG100WritesAJpegAndDisposesTheBitmap()
		{
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".jpg");
			Bitmap bmp = new Bitmap(64, 48);
			using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
			BmpToJpg.SaveJPG100(bmp, file, 90);
			using (Image jpg = Image.FromFile(file))
			{
				Assert.Equal(ImageFormat.Jpeg.Guid, jpg.RawFormat.Guid);
				Assert.Equal(new Size(64, 48), jpg.Size);
				Assert.True(((Bitmap)jpg).GetPixel(32, 24).R > 200);
			}
			Assert.Throws<System.ArgumentException>(() => bmp.Width);
			File.Delete(file);
		}

		[Fact]
		public void ScanEngineIsReadBackAfterSaveAndDefaultsToV20()
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\QuaroRio\\TSScan"))
			{
				object old = key.GetValue("ScanEngine");
				key.DeleteValue("ScanEngine", false);
				Assert.Equal("V2.0", ScanEngineSettings.Read());
				ScanEngineSettings.Save("V3.0");
				Assert.Equal("V3.0", ScanEngineSettings.Read());
				if (old != null) key.SetValue("ScanEngine", old); else key.DeleteValue("ScanEngine");
			}
		}
	}
}
