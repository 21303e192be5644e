using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace sytevel.Tests.GartaVex
{
    public class ProgramTests
    {
        [Fact]
        public void SavescannersListsEveryScanner()
        {
            using (var p = new GartaVexProfile())
            {
                p.Run("savescanners");

                Assert.Equal("2", p.Read("Scanners.ini", "Scanners", "Count"));
                Assert.Equal("Office Flatbed", p.Read("Scanners.ini", "Scanners", "Scanner0"));
                Assert.Equal("Photo Scanner®", p.Read("Scanners.ini", "Scanners", "Scanner1"));
                Assert.Equal("0", p.Read("ScanStatus.ini", "status", "info"));
            }
        }

        [Fact]
        public void PagesizesListsTheSelectedScannersSizes()
        {
            using (var p = new GartaVexProfile())
            {
                p.Write("Scanners.ini", "[SelectedScanner]\r\nscanner=Photo Scanner?\r\n");

                p.Run("pagesizes");

                Assert.Equal("USLetter!USLegal!", p.Read("Scanners.ini", "SelectedScanner", "pagesizes"));
                Assert.Equal("0", p.Read("ScanStatus.ini", "status", "info"));
            }
        }

        [Theory]
        [InlineData("jpg", "Image01.jpg,Image02.jpg,Image03.jpg", "3")]
        [InlineData("tif", "Image00.tif", "0")]
        [InlineData("pdf", "Image00.pdf", "0")]
        public void ScanWritesThePagesInTheChosenFormat(string format, string files, string copies)
        {
            using (var p = new GartaVexProfile())
            {
                p.Write("ScanOptions.ini", "[scanoptions]\r\nscanner=Office Flatbed\r\ncolor=Color\r\nformat=" + format + "\r\n");

                p.Run("scan");

                Assert.Equal("1", p.Read("ScanStatus.ini", "status", "info"));
                Assert.Equal(copies, p.Read("ScanStatus.ini", "status", "copies"));
                string last = p.Read("ScanStatus.ini", "status", "filename");
                string folder = Path.GetDirectoryName(last);
                Assert.Equal(files, string.Join(",", Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f)));
                Assert.Equal("Office Flatbed", p.Read("Scanners.ini", "Scanners", "Last"));
                if (format == "tif")
                    using (var tiff = Image.FromStream(new MemoryStream(File.ReadAllBytes(last)))) Assert.Equal(3, tiff.GetFrameCount(FrameDimension.Page));
                if (format == "pdf")
                    Assert.Equal(3, Regex.Matches(Encoding.ASCII.GetString(File.ReadAllBytes(last)), @"/Type /Page ").Count);
            }
        }

        [Fact]
        public void ScanSkippingBlankPagesReportsTheLastPageSaved()
        {
            using (var p = new GartaVexProfile())
            {
                string pages = Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("TWAIN_SIMULATOR")), "pages");
                Directory.CreateDirectory(pages);
                for (int i = 1; i <= 4; i++)
                    using (var page = new Bitmap(40, 40))
                    using (var g = Graphics.FromImage(page))
                    {
                        g.Clear(Color.White);
                        if (i < 4) g.FillRectangle(Brushes.Black, 0, 0, 20, 40);
                        page.Save(Path.Combine(pages, i + ".png"), ImageFormat.Png);
                    }
                File.WriteAllText(Environment.GetEnvironmentVariable("TWAIN_SIMULATOR"), "[Office Flatbed]\nPages=pages\n");
                p.Write("ScanOptions.ini", "[scanoptions]\r\nscanner=Office Flatbed\r\ncolor=Color\r\nformat=jpg\r\nskipifblank=skip\r\n");

                p.Run("scan");

                string last = p.Read("ScanStatus.ini", "status", "filename");
                Assert.Equal("Image03.jpg", Path.GetFileName(last));
                Assert.True(File.Exists(last));
                Assert.Equal("3", p.Read("ScanStatus.ini", "status", "copies"));
            }
        }

        [Fact]
        public void ScanWithARegionCutsThePageBetweenItsEdges()
        {
            using (var p = new GartaVexProfile())
            {
                // An A6 page at 50 dpi; the region edges 20..60 across and 20..80 down scale to
                // 0.38..1.15 and 0.42..1.67 inches, so the page cut is about 38 x 63 pixels.
                p.Write("ScanOptions.ini", "[scanoptions]\r\nscanner=Office Flatbed\r\ncolor=Color\r\nformat=jpg\r\nregion=true\r\nleft=20\r\ntop=20\r\nright=60\r\nbottom=80\r\n");

                p.Run("scan");

                using (var page = Image.FromStream(new MemoryStream(File.ReadAllBytes(p.Read("ScanStatus.ini", "status", "filename")))))
                    Assert.Equal(new Size(38, 63), page.Size);
            }
        }

        [Fact]
        public void ScanFromAnUnknownScannerEndsAsFailed()
        {
            using (var p = new GartaVexProfile())
            {
                p.Write("ScanOptions.ini", "[scanoptions]\r\nscanner=No Such Scanner\r\nformat=jpg\r\n");

                p.Run("scan");

                Assert.Equal("3", p.Read("ScanStatus.ini", "status", "info"));
                Assert.NotEmpty(p.Read("ScanStatus.ini", "status", "error"));
            }
        }

        [Theory]
        [InlineData("pagesizes savescanners", "savescanners")]
        [InlineData("savescanners scan", "scan")]
        [InlineData("pagesizes scan", "scan")]
        [InlineData("unknown pagesizes", "pagesizes")]
        public void OnlyTheFirstVerbByPrecedenceRuns(string args, string ran)
        {
            using (var p = new GartaVexProfile())
            {
                p.Write("Scanners.ini", "[SelectedScanner]\r\nscanner=Office Flatbed\r\n");
                p.Write("ScanOptions.ini", "[scanoptions]\r\nscanner=Office Flatbed\r\nformat=jpg\r\n");

                p.Run(args.Split(' '));

                Assert.Equal(ran == "scan", p.Read("ScanStatus.ini", "status", "filename") != null);
                Assert.Equal(ran == "savescanners", p.Read("Scanners.ini", "Scanners", "Count") != null);
                Assert.Equal(ran == "pagesizes", p.Read("Scanners.ini", "SelectedScanner", "pagesizes") != null);
            }
        }

        [Theory]
        [InlineData("Photo Scanner®", "Photo Scanner®")]
        [InlineData("Unplugged Scanner", "Office Flatbed")]
        public void SavescannersKeepsTheLastScannerOnlyWhileListed(string last, string expected)
        {
            using (var p = new GartaVexProfile())
            {
                p.Write("Scanners.ini", "[Scanners]\r\nLast=" + last + "\r\n");

                p.Run("savescanners");

                Assert.Equal(expected, p.Read("Scanners.ini", "Scanners", "Last"));
            }
        }
    }
}
