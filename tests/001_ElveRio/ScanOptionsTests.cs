using TwainConsoleDemo;
using Xunit;

namespace sytevel.Tests.GartaVex
{
    public class ScanOptionsTests
    {
        [Theory]
        [InlineData("brightness=150\r\ncontrast=40\r\n", 50, -60, true)]
        [InlineData("brightness=0\r\ncontrast=200\r\n", -100, 100, true)]
        [InlineData("brightness=bright\r\n", 0, 0, false)]
        public void BrightnessAndContrastMapFrom0To200OntoMinus100To100(string lines, int brightness, int contrast, bool setup)
        {
            using (var p = new GartaVexProfile())
            {
                p.Write("ScanOptions.ini", "[scanoptions]\r\n" + lines);

                var options = new ScanOptions();

                Assert.Equal(brightness, options.Brightness);
                Assert.Equal(contrast, options.Contrast);
                Assert.Equal(setup, options.brightnesssetup);
            }
        }

        [Theory]
        [InlineData("12.345678", 12.34f)]
        [InlineData("7,5", 7.5f)]
        [InlineData("", 0f)]
        public void RegionValuesTakeDotOrCommaAndFiveCharacters(string left, float expected)
        {
            using (var p = new GartaVexProfile())
            {
                p.Write("ScanOptions.ini", "[scanoptions]\r\nregion=true\r\nleft=" + left + "\r\n");

                var options = new ScanOptions();

                Assert.Equal(expected, options.GetIniScanRegion("left"));
                Assert.True(options.regionsetup);
            }
        }
    }
}
