// Stand-in for the Vintasoft.Twain SDK: the encoder settings the scanner program fills in.
using Vintasoft.Twain.ImageEncoders.PdfEncoder;

namespace Vintasoft.Twain.ImageEncoders
{
    public enum TiffCompression { Auto, Group4, JpegOldStyle, Uncompressed, Jpeg, Lzw, CcittGroup4Fax, Zip }

    public enum PdfImageCompression { Auto, Mono, Jpeg, Lzw, Uncompressed, CcittGroup4Fax, Flate }

    public class TwainImageEncoderSettings
    {
        public int JpegQuality { get; set; } = 90;
    }

    public class TwainJpegEncoderSettings : TwainImageEncoderSettings
    {
    }

    public class TwainTiffEncoderSettings : TwainImageEncoderSettings
    {
        public TiffCompression TiffCompression { get; set; } = TiffCompression.Auto;

        public bool TiffMultiPage { get; set; }
    }

    public class TwainPdfEncoderSettings : TwainImageEncoderSettings
    {
        public PdfImageCompression PdfImageCompression { get; set; } = PdfImageCompression.Auto;

        public PdfDocumentInfo PdfDocumentInfo { get; } = new PdfDocumentInfo();

        public bool PdfMultiPage { get; set; }
    }
}
