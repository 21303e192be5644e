using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace sytevel.Client.Core.Win32
{
    /// <summary>
    /// Position and state of a window known only by its handle (a window of another program),
    /// through user32 (Windows hosts).
    /// </summary>
    public static class WindowHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        private static extern bool IsZoomed(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int flags);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int command);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>The top-level window with exactly this title, IntPtr.Zero when there is none.</summary>
        public static IntPtr FindWindow(string windowTitle)
        {
            return FindWindow(null, windowTitle);
        }

        /// <summary>Brings the window to the front, restored first when it is minimised.</summary>
        public static void ActivateWindow(IntPtr hWnd)
        {
            if (IsIconic(hWnd))
            {
                ShowWindow(hWnd, SW_SHOWNORMAL);
            }
            SetForegroundWindow(hWnd);
        }

        public static RECT GetWindowPosition(IntPtr hWnd)
        {
            GetWindowRect(hWnd, out RECT rect);
            return rect;
        }

        public static WindowState GetWindowState(IntPtr hWnd)
        {
            return IsZoomed(hWnd) ? WindowState.Maximized : IsIconic(hWnd) ? WindowState.Minimized : WindowState.Normal;
        }

        public static void SetWindowPosition(IntPtr hWnd, int x, int y, int width, int height, int flags)
        {
            SetWindowPos(hWnd, IntPtr.Zero, x, y, width, height, flags);
        }

        public static void SetWindowState(IntPtr hWnd, WindowState windowState)
        {
            ShowWindow(hWnd, windowState == WindowState.Maximized ? SW_SHOWMAXIMIZED : windowState == WindowState.Minimized ? SW_SHOWMINIMIZED : SW_SHOWNORMAL);
        }
    }
}
