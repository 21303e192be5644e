using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace sytevel.Client.Core.ui.Extensions
{
    /// <summary>
    /// Images of the client: looked up by key in the application's resources (the image
    /// dictionaries the program merges), the UAC shield, and resizing.
    /// </summary>
    public static class ImageSourceExtensions
    {
        /// <summary>The image stored under the key, e.g. "Images.Default.print.print_preview_16x16"; null when there is none.</summary>
        public static ImageSource GetImage(this string key)
        {
            return Application.Current?.TryFindResource(key) as ImageSource;
        }

        /// <summary>
        /// The image file (.png) or XAML image (.xaml) under the base pack URI, e.g.
        /// "pack://application:,,,/Assembly;component/Resources/" + "Images/FileTypes/PDF.png";
        /// the fallback path when the first cannot be loaded; null when neither can.
        /// </summary>
        public static ImageSource GetImage(this string baseUri, string path, string fallbackPath)
        {
            foreach (string candidate in new[] { path, fallbackPath })
            {
                try
                {
                    var uri = new Uri(baseUri + candidate, UriKind.Absolute);
                    if (candidate.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                    {
                        return (ImageSource)Application.LoadComponent(new Uri(uri.AbsolutePath, UriKind.Relative));
                    }
                    return new BitmapImage(uri);
                }
                catch (Exception)
                {
                    // missing resource: try the fallback
                }
            }
            return null;
        }

        public static ImageSource GetUACShieldIcon()
        {
            return Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Shield.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>The image drawn at the given size; null stays null.</summary>
        public static ImageSource CreateResizedImage(this ImageSource source, int width, int height)
        {
            if (source == null)
            {
                return null;
            }

            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawImage(source, new Rect(0, 0, width, height));
            }

            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap;
        }
    }
}
