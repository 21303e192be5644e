/*
 * Encodes a Bitmap as JPEG to a file or a stream with the codec that GetEncoder finds, then
 * disposes the bitmap, so callers must not use it afterwards.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace TSscan_Client
{
	public static class BmpToJpg
	{
		public static void SaveJPG100(Bitmap bmp, string filename, int quality)
		{
			EncoderParameters encoderParameters = new EncoderParameters(1);
			// The Quality parameter takes a 64-bit value, so quality is widened to long; GDI+
			// expects it from 0 to 100.
			encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
			bmp.Save(filename, BmpToJpg.GetEncoder(ImageFormat.Jpeg), encoderParameters);
			bmp.Dispose();
		}

		public static void SaveJPG100(Bitmap bmp, Stream stream)
		{
			EncoderParameters encoderParameters = new EncoderParameters(1);
			encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, 100L);
			bmp.Save(stream, BmpToJpg.GetEncoder(ImageFormat.Jpeg), encoderParameters);
			bmp.Dispose();
		}

		public static ImageCodecInfo GetEncoder(ImageFormat format)
		{
			// Returns the first installed decoder whose FormatID equals the format's Guid, or null
			// if none matches.
			foreach (ImageCodecInfo imageCodecInfo in ImageCodecInfo.GetImageDecoders())
			{
				bool flag = imageCodecInfo.FormatID == format.Guid;
				if (flag)
				{
					return imageCodecInfo;
				}
			}
			return null;
		}
	}
}
