// Stand-in for the Vintasoft.Twain SDK: the image processing behind AcquiredImage and the
// simulated scanner (pixel type conversion, brightness, contrast, inversion, blank page test,
// despeckle, deskew and border cropping), on 24-bit RGB bitmaps.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Vintasoft.Twain.ImageFilters
{
    internal static class PixelFilters
    {
        internal static void ToBlackWhite(Bitmap bitmap, int threshold)
        {
            Map(bitmap, (r, g, b) => { byte v = Luminance(r, g, b) >= threshold ? (byte)255 : (byte)0; return new[] { v, v, v }; });
        }

        internal static void ToGray(Bitmap bitmap)
        {
            Map(bitmap, (r, g, b) => { byte v = Luminance(r, g, b); return new[] { v, v, v }; });
        }

        internal static void Brightness(Bitmap bitmap, int brightness)
        {
            int add = brightness * 255 / 100;
            Map(bitmap, (r, g, b) => new[] { Clamp(r + add), Clamp(g + add), Clamp(b + add) });
        }

        internal static void Contrast(Bitmap bitmap, int contrast)
        {
            float factor = (100f + contrast) / 100f;
            Map(bitmap, (r, g, b) => new[] { Clamp((r - 128) * factor + 128), Clamp((g - 128) * factor + 128), Clamp((b - 128) * factor + 128) });
        }

        internal static void Invert(Bitmap bitmap)
        {
            Map(bitmap, (r, g, b) => new[] { (byte)(255 - r), (byte)(255 - g), (byte)(255 - b) });
        }

        /// <summary>Share of the pixels that are ink (darker than mid gray).</summary>
        internal static float InkFraction(Bitmap bitmap)
        {
            bool[] ink = Ink(bitmap);
            int count = 0;
            foreach (bool i in ink) if (i) count++;
            return (float)count / ink.Length;
        }

        /// <summary>Turns groups of at most maxSize touching ink pixels white.</summary>
        internal static void Despeckle(Bitmap bitmap, int maxSize)
        {
            int w = bitmap.Width, h = bitmap.Height;
            bool[] ink = Ink(bitmap), seen = new bool[ink.Length], clear = new bool[ink.Length];
            var group = new List<int>();
            var todo = new Stack<int>();
            for (int start = 0; start < ink.Length; start++)
            {
                if (!ink[start] || seen[start]) continue;
                group.Clear();
                todo.Push(start);
                seen[start] = true;
                while (todo.Count > 0)
                {
                    int p = todo.Pop(), x = p % w, y = p / w;
                    group.Add(p);
                    for (int dy = -1; dy <= 1; dy++)
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            int nx = x + dx, ny = y + dy, n = ny * w + nx;
                            if (nx < 0 || ny < 0 || nx >= w || ny >= h || !ink[n] || seen[n]) continue;
                            seen[n] = true;
                            todo.Push(n);
                        }
                }
                if (group.Count <= maxSize) foreach (int p in group) clear[p] = true;
            }
            int index = 0;
            Map(bitmap, (r, g, b) => clear[index++] ? new byte[] { 255, 255, 255 } : new[] { r, g, b });
        }

        /// <summary>
        /// Finds the skew by the angle at which the ink's row profile is sharpest (text lines
        /// level), and turns the page back by it.
        /// </summary>
        internal static Bitmap Deskew(Bitmap bitmap, Color background, int maxAngle, int angleSteps)
        {
            int w = bitmap.Width, h = bitmap.Height;
            bool[] ink = Ink(bitmap);
            var points = new List<Point>();
            for (int i = 0; i < ink.Length; i++) if (ink[i]) points.Add(new Point(i % w, i / w));
            if (points.Count == 0) return bitmap;

            double best = 0, bestScore = -1;
            int steps = Math.Max(1, angleSteps);
            for (int s = -maxAngle * steps; s <= maxAngle * steps; s++)
            {
                double angle = s * Math.PI / 180 / steps, sin = Math.Sin(angle), cos = Math.Cos(angle);
                var rows = new Dictionary<int, int>();
                foreach (Point p in points)
                {
                    int row = (int)Math.Round(p.Y * cos - p.X * sin);
                    rows.TryGetValue(row, out int n);
                    rows[row] = n + 1;
                }
                double score = 0;
                foreach (int n in rows.Values) score += (double)n * n;
                if (score > bestScore) { bestScore = score; best = s * 1.0 / steps; }
            }
            if (best == 0) return bitmap;

            var straight = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            straight.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
            using (Graphics g = Graphics.FromImage(straight))
            {
                g.Clear(background);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.TranslateTransform(w / 2f, h / 2f);
                g.RotateTransform((float)-best);
                g.TranslateTransform(-w / 2f, -h / 2f);
                g.DrawImage(bitmap, 0, 0, w, h);
            }
            bitmap.Dispose();
            return straight;
        }

        /// <summary>The part of the page that holds ink, widened by margin pixels; an empty page stays whole.</summary>
        internal static Bitmap CropToContent(Bitmap bitmap, int margin)
        {
            int w = bitmap.Width, h = bitmap.Height, left = w, top = h, right = -1, bottom = -1;
            bool[] ink = Ink(bitmap);
            for (int i = 0; i < ink.Length; i++)
            {
                if (!ink[i]) continue;
                left = Math.Min(left, i % w); right = Math.Max(right, i % w);
                top = Math.Min(top, i / w); bottom = Math.Max(bottom, i / w);
            }
            if (right < 0) return bitmap;
            var area = Rectangle.Intersect(new Rectangle(0, 0, w, h), Rectangle.FromLTRB(left - margin, top - margin, right + margin + 1, bottom + margin + 1));
            Bitmap cropped = bitmap.Clone(area, PixelFormat.Format24bppRgb);
            cropped.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
            bitmap.Dispose();
            return cropped;
        }

        private static bool[] Ink(Bitmap bitmap)
        {
            var ink = new bool[bitmap.Width * bitmap.Height];
            int index = 0;
            Map(bitmap, (r, g, b) => { ink[index++] = Luminance(r, g, b) < 128; return null; });
            return ink;
        }

        private static byte Luminance(byte r, byte g, byte b)
        {
            return (byte)((r * 299 + g * 587 + b * 114) / 1000);
        }

        private static byte Clamp(float value)
        {
            return (byte)Math.Max(0, Math.Min(255, (int)Math.Round(value)));
        }

        /// <summary>Runs f over every pixel in row order (r, g, b in, new r, g, b out; null keeps the pixel).</summary>
        private static void Map(Bitmap bitmap, Func<byte, byte, byte, byte[]> f)
        {
            var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            var bytes = new byte[data.Stride * bitmap.Height];
            Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            bool changed = false;
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                {
                    int at = y * data.Stride + x * 3;
                    byte[] rgb = f(bytes[at + 2], bytes[at + 1], bytes[at]);
                    if (rgb == null) continue;
                    bytes[at + 2] = rgb[0]; bytes[at + 1] = rgb[1]; bytes[at] = rgb[2];
                    changed = true;
                }
            if (changed) Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            bitmap.UnlockBits(data);
        }
    }
}
