// Stand-in for the Vintasoft.Twain SDK: JPEG encoding through System.Drawing.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Vintasoft.Twain.ImageEncoders.JpegEncoder
{
    internal static class JpegFile
    {
        internal static byte[] Encode(Bitmap bitmap, int quality)
        {
            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (var parameters = new EncoderParameters(1))
            using (var stream = new MemoryStream())
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                bitmap.Save(stream, codec, parameters);
                return stream.ToArray();
            }
        }
    }
}
