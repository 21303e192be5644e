// Stand-in for the Vintasoft.Twain SDK: the image of the page just scanned, with the image
// processing and saving calls the scanner program uses. The pixels are kept as 24-bit RGB;
// ImageInfo.PixelType tells what the scanner delivered.
using System;
using System.Drawing;
using System.IO;
using Vintasoft.Twain.ImageEncoders;
using Vintasoft.Twain.ImageEncoders.JpegEncoder;
using Vintasoft.Twain.ImageEncoders.PdfEncoder;
using Vintasoft.Twain.ImageFilters;

namespace Vintasoft.Twain
{
    public class AcquiredImage
    {
        private Bitmap _bitmap;

        internal AcquiredImage(Bitmap bitmap, PixelType pixelType)
        {
            _bitmap = bitmap;
            ImageInfo = new AcquiredImageInfo(pixelType);
        }

        public AcquiredImageInfo ImageInfo { get; }

        /// <summary>Brightness change from -100 to 100.</summary>
        public void ChangeBrightness(int brightness) { PixelFilters.Brightness(_bitmap, brightness); }

        /// <summary>Contrast change from -100 to 100.</summary>
        public void ChangeContrast(int contrast) { PixelFilters.Contrast(_bitmap, contrast); }

        /// <summary>True when at most this fraction of the pixels is not background.</summary>
        public bool IsBlank(float maxNoiseFraction) { return PixelFilters.InkFraction(_bitmap) <= maxNoiseFraction; }

        /// <summary>Removes dark specks of at most maxSpeckSize pixels; the other values tune the
        /// SDK's own filter and have no use here.</summary>
        public void Despeckle(int maxSpeckSize, int level2, int level3, int level4) { PixelFilters.Despeckle(_bitmap, maxSpeckSize); }

        /// <summary>Straightens the page when it lies up to maxAngle degrees askew, filling the
        /// corners with the border colour; the angle is searched in 1/angleSteps degree steps.</summary>
        public void Deskew(BorderColor borderColor, int maxAngle, int angleSteps)
        {
            _bitmap = PixelFilters.Deskew(_bitmap, borderColor == BorderColor.White ? Color.White : Color.Black, maxAngle, angleSteps);
        }

        /// <summary>Cuts off the empty border around the page content, keeping margin pixels.</summary>
        public void DetectBorder(int margin) { _bitmap = PixelFilters.CropToContent(_bitmap, margin); }

        public void Invert() { PixelFilters.Invert(_bitmap); }

        /// <summary>
        /// Saves as JPEG, TIFF or PDF, by the settings' kind or else by the file extension. A
        /// multipage TIFF or PDF that exists already gets the page added at its end.
        /// </summary>
        public void Save(string filename, TwainImageEncoderSettings settings)
        {
            string extension = Path.GetExtension(filename).ToLowerInvariant();
            if (settings == null)
            {
                if (extension == ".jpg" || extension == ".jpeg") settings = new TwainJpegEncoderSettings();
                else if (extension == ".tif" || extension == ".tiff") settings = new TwainTiffEncoderSettings();
                else if (extension == ".pdf") settings = new TwainPdfEncoderSettings();
                else throw new TwainException("No image encoder for the file name: " + filename);
            }

            var tiff = settings as TwainTiffEncoderSettings;
            var pdf = settings as TwainPdfEncoderSettings;
            if (tiff != null)
            {
                byte[] page = TiffFile.Encode(_bitmap, tiff.TiffCompression);
                if (tiff.TiffMultiPage && File.Exists(filename) && new FileInfo(filename).Length > 0) TiffFile.AppendPage(filename, page);
                else File.WriteAllBytes(filename, page);
            }
            else if (pdf != null)
            {
                PdfFile.SavePage(filename, _bitmap, ImageInfo.PixelType, pdf, pdf.PdfMultiPage && File.Exists(filename));
            }
            else
            {
                File.WriteAllBytes(filename, JpegFile.Encode(_bitmap, settings.JpegQuality));
            }
        }
    }

    public class AcquiredImageInfo
    {
        internal AcquiredImageInfo(PixelType pixelType) { PixelType = pixelType; }

        public PixelType PixelType { get; }
    }
}
