/*
 * Holds the saved bounds and state of one window and moves them between a live window and
 * ClientWindowSettings. Save reads either a WPF Window or a native handle through WindowHelper,
 * then hands this object to SaveWindowSettings, which writes the file. Restore applies the saved
 * bounds only when they fit inside the DPI-scaled virtual screen and are at least the default
 * size. Otherwise it falls back to the default size or maximizes the window. XmlInclude lets the
 * serializer read and write MainWindowSettings entries in the same list.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml.Serialization;
using NLog;
using sytevel.Client.Core.Win32;

namespace sytevel.Client.Core.ui.Settings
{
    [XmlInclude(typeof(MainWindowSettings))]
    public class WindowSettings
    {
        #region Members

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Properties
        /// <summary>
        /// ClientWindowSettings uses this key to find the entry. The Window overload of Save sets
        /// it to the window type's full name.
        /// </summary>
        public String Name { get; set; }
        public Double Width { get; set; }
        public Double Height { get; set; }
        public Double Left { get; set; }
        public Double Top { get; set; }
        public WindowState WindowState { get; set; }

        #endregion

        #region Methods
        public void Save(
            ClientWindowSettings clientWindowSettings, 
            Window window)
        {
            if (window != null)
            {
                Name = window.GetType().FullName;
                // For a maximized window only the state is stored, so the earlier normal bounds
                // stay in place and are reused on restore.
                if (window.WindowState == WindowState.Maximized)
                {
                    WindowState = window.WindowState;
                }
                else
                {
                    Left = window.Left;
                    Top = window.Top;
                    Width = window.Width;
                    Height = window.Height;
                    WindowState = window.WindowState;
                }
            }

            if (clientWindowSettings != null)
            {
                clientWindowSettings.SaveWindowSettings(this);
            }
        }

        public void Save(
            ClientWindowSettings clientWindowSettings, 
            IntPtr hWnd, 
            String name)
        {
            if (hWnd != IntPtr.Zero)
            {
                var windowsPosition = WindowHelper.GetWindowPosition(hWnd);
                var windowState = WindowHelper.GetWindowState(hWnd);

                Name = name;
                if (windowState == WindowState.Maximized)
                {
                    WindowState = windowState;
                }
                else
                {
                    Left = windowsPosition.Left;
                    Top = windowsPosition.Top;
                    // The native rectangle holds edges, so size is their difference, e.g. Left 100
                    // and Right 1300 give Width 1200.
                    Width = windowsPosition.Right - windowsPosition.Left;
                    Height = windowsPosition.Bottom - windowsPosition.Top;
                    WindowState = windowState;
                }
            }

            if (clientWindowSettings != null)
            {
                clientWindowSettings.SaveWindowSettings(this);
            }
        }

        /// <summary>
        /// A hidden 10x10 window at the saved position is used to read the DPI of the saved
        /// location when only a window handle exists. Its handle is created without showing it,
        /// and it is closed again after the read.
        /// </summary>
        public DpiScale GetDpiScale()
        {
            var window = new Window
            {
                Left = Left,
                Top = Top,
                Width = 10,
                Height = 10
            };

            new WindowInteropHelper(window).EnsureHandle();
            var dpiScale = VisualTreeHelper.GetDpi(window);
            window.Close();
            _logger.Debug($"GetDpiScale: X: '{dpiScale.DpiScaleX}', Y: '{dpiScale.DpiScaleY}'");

            return dpiScale;
        }

        public void Restore(Window window, 
            Double defaultWidth, 
            Double defaultHeight)
        {
            // The virtual screen size is in device-independent units, and multiplying by the DPI
            // scale gives the bound used below. Example: a width of 1920 at scale 1.25 gives 2400,
            // so Left 100 with Width 1200 passes, since 1300 is at most 2400.
            var dpiScale = VisualTreeHelper.GetDpi(window);

            var screenWith = SystemParameters.VirtualScreenWidth * dpiScale.DpiScaleX;
            var screenHeight = SystemParameters.VirtualScreenHeight * dpiScale.DpiScaleY;
            _logger.Debug($"WindowSettings Restore" +
                          $@" -> Name: '{Name}'," +
                          $@" ScreenWidth: '{screenWith}', ScreenHeight: '{screenHeight}'," +
                          $@" PosX: '{Left}', PosY: '{Top}'," +
                          $@" Width: '{Width}', Height: '{Height}'," +
                          $@" DpiScaleX: '{dpiScale.DpiScaleX}', DpiScale>: '{dpiScale.DpiScaleY}'");
            if (Left + Width <= screenWith &&
                Top + Height <= screenHeight &&
                Left >= 0 &&
                Top >= 0 &&
                Width >= defaultWidth &&
                Height >= defaultHeight)
            {
                // Set to full positions in Windows
                window.Left = Left;
                window.Top = Top;
                window.Width = Width;
                window.Height = Height;
                // A saved minimized state is not reapplied, so the window opens in its current
                // state.
                if (WindowState != WindowState.Minimized)
                {
                    window.WindowState = WindowState;
                }
            }
            else
            {
                // Reached when the saved bounds leave the screen, start at a negative position or
                // are smaller than the default. If the screen cannot hold the default size the
                // window is maximized; otherwise it gets the default size in normal state.
                if (screenWith <= defaultWidth ||
                    screenHeight <= defaultHeight)
                {
                    window.WindowState = WindowState.Maximized;
                }
                else
                {
                    window.Width = defaultWidth;
                    window.Height = defaultHeight;
                    window.WindowState = WindowState.Normal;
                }
            }
        }

        public void Restore(IntPtr hWnd,
            Double defaultWidth,
            Double defaultHeight)
        {
            // Without a WPF window, the DPI comes from the hidden probe window placed at the saved
            // position.
            var dpiScale = GetDpiScale();
            var screenWith = SystemParameters.VirtualScreenWidth * dpiScale.DpiScaleX;
            var screenHeight = SystemParameters.VirtualScreenHeight * dpiScale.DpiScaleY;

            _logger.Debug(
                $"WindowSettings Restore -> " +
                $@"Name: '{Name}'," +
                $@" ScreenWidth: '{screenWith}', ScreenHeight: '{screenHeight}'," +
                $@" PosX: '{Left}', PosY: '{Top}'," +
                $@" Width: '{Width}', Height: '{Height}'," +
                $@" DpiScaleX: '{dpiScale.DpiScaleX}', DpiScale>: '{dpiScale.DpiScaleY}'");

            const Int32 flags = 0x0040;
            if (Left + Width <= screenWith &&
                Top + Height <= screenHeight &&
                Left >= 0 &&
                Top >= 0 &&
                Width >= defaultWidth &&
                Height >= defaultHeight)
            {
                // The saved values pass through Convert.ToInt32, which rounds halves to even, e.g.
                // 100.5 becomes 100.
                _logger.Debug("Restore Window Left: '{0}', Top: '{1}', Width: '{2}', Height: '{3}'",
                    Left, Top, Width, Height);

                // Set to full positions in Windows
                WindowHelper.SetWindowPosition(
                    hWnd,
                    Convert.ToInt32(Left),
                    Convert.ToInt32(Top),
                    Convert.ToInt32(Width),
                    Convert.ToInt32(Height),
                    flags);

                if (WindowState != WindowState.Minimized)
                {
                    _logger.Debug("Restore WindowState: '{0}'", WindowState);
                    WindowHelper.SetWindowState(hWnd, WindowState);
                }
            }
            else
            {
                if (screenWith <= defaultWidth ||
                    screenHeight <= defaultHeight)
                {
                    _logger.Debug("Restore WindowState: '{0}'", WindowState);
                    WindowHelper.SetWindowState(hWnd, WindowState.Maximized);
                }
                else
                {
                    // Keeps the window's current native position and only resizes it to the
                    // default size.
                    var position = WindowHelper.GetWindowPosition(hWnd);
                    _logger.Debug("Restore Window With Default Values, Left: '{0}', Top: '{1}', Width: '{2}', Height: '{3}'",
                        position.Left, position.Top, defaultWidth, defaultHeight);

                    // Set to Default
                    WindowHelper.SetWindowPosition(
                        hWnd, 
                        position.Left,
                        position.Top,
                        Convert.ToInt32(defaultWidth), 
                        Convert.ToInt32(defaultHeight), 
                        flags);
                    WindowHelper.SetWindowState(hWnd, WindowState.Normal);
                }
            }
        }
        #endregion
    }
}
