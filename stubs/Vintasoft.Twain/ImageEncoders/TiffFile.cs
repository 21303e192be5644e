// Stand-in for the Vintasoft.Twain SDK: TIFF pages encoded through System.Drawing, and pages
// added to an existing TIFF file by linking their image file directory (IFD) after its last one.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Vintasoft.Twain.ImageEncoders
{
    internal static class TiffFile
    {
        /// <summary>One TIFF page. System.Drawing's TIFF encoder offers LZW, CCITT (1-bit only) and
        /// no compression; RGB pages asking for another kind are written with LZW.</summary>
        internal static byte[] Encode(Bitmap bitmap, TiffCompression compression)
        {
            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Tiff.Guid);
            EncoderValue value = compression == TiffCompression.Uncompressed ? EncoderValue.CompressionNone : EncoderValue.CompressionLZW;
            using (var parameters = new EncoderParameters(1))
            using (var stream = new MemoryStream())
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Compression, (long)value);
                bitmap.Save(stream, codec, parameters);
                return stream.ToArray();
            }
        }

        /// <summary>Adds the first page of a one-page TIFF to the end of a TIFF file.</summary>
        internal static void AppendPage(string filename, byte[] page)
        {
            byte[] file = File.ReadAllBytes(filename);
            bool bigEndian = file[0] == 'M';
            if (page[0] != file[0]) throw new TwainException("The TIFF file and the page differ in byte order.");

            // Last IFD of the file: its "next IFD" field gets the new page.
            long ifd = Read(file, 4, 4, bigEndian), nextField;
            while (true)
            {
                nextField = ifd + 2 + 12 * Read(file, ifd, 2, bigEndian);
                long next = Read(file, nextField, 4, bigEndian);
                if (next == 0) break;
                ifd = next;
            }

            // The page's bytes go to the end of the file (word aligned), so every offset in its IFD moves by shift.
            long shift = file.Length + (file.Length & 1);
            long pageIfd = Read(page, 4, 4, bigEndian);
            long entries = Read(page, pageIfd, 2, bigEndian);
            for (long e = pageIfd + 2; e < pageIfd + 2 + 12 * entries; e += 12)
            {
                int tag = (int)Read(page, e, 2, bigEndian), type = (int)Read(page, e + 2, 2, bigEndian);
                long count = Read(page, e + 4, 4, bigEndian);
                int size = TypeSize(type);
                bool outside = size * count > 4;
                // StripOffsets, TileOffsets and JPEGInterchangeFormat hold offsets as their values.
                if (tag == 273 || tag == 324 || tag == 513)
                {
                    long at = outside ? Read(page, e + 8, 4, bigEndian) : e + 8;
                    for (long i = 0; i < count; i++)
                        Write(page, at + i * size, size, Read(page, at + i * size, size, bigEndian) + shift, bigEndian);
                }
                if (outside) Write(page, e + 8, 4, Read(page, e + 8, 4, bigEndian) + shift, bigEndian);
            }
            Write(page, pageIfd + 2 + 12 * entries, 4, 0, bigEndian);
            Write(file, nextField, 4, pageIfd + shift, bigEndian);

            using (var stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                stream.Write(file, 0, file.Length);
                if ((file.Length & 1) == 1) stream.WriteByte(0);
                stream.Write(page, 0, page.Length);
            }
        }

        private static int TypeSize(int type)
        {
            switch (type)
            {
                case 3: case 8: return 2;
                case 4: case 9: case 11: return 4;
                case 5: case 10: case 12: return 8;
                default: return 1;
            }
        }

        private static long Read(byte[] data, long at, int size, bool bigEndian)
        {
            if (size > 4) size = 4;
            long value = 0;
            for (int i = 0; i < size; i++)
                value |= (long)data[at + i] << (8 * (bigEndian ? size - 1 - i : i));
            return value;
        }

        private static void Write(byte[] data, long at, int size, long value, bool bigEndian)
        {
            for (int i = 0; i < size; i++)
                data[at + i] = (byte)(value >> (8 * (bigEndian ? size - 1 - i : i)));
        }
    }
}
