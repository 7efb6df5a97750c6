using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace VMS
{
    /// <summary>
    /// Gives a borderless window (WindowStyle None) the system's drop shadow through the desktop window manager
    /// </summary>
    public static class DwmDropShadow
    {
        private const int DWMWA_NCRENDERING_POLICY = 2;
        private const int DWMNCRP_ENABLED = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct Margins
        {
            public int Left;
            public int Right;
            public int Top;
            public int Bottom;
        }

        [DllImport("dwmapi.dll", PreserveSig = true)]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        [DllImport("dwmapi.dll")]
        private static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref Margins pMarInset);

        /// <summary>
        /// Called from the window's constructor: the shadow is set once the window has its handle
        /// </summary>
        public static void DropShadowToWindow(Window window)
        {
            // The handle exists only from SourceInitialized on, so subscribing here in the
            // constructor catches the one time the event is raised.
            window.SourceInitialized += (sender, e) => DropShadow(window);
        }

        private static void DropShadow(Window window)
        {
            try
            {
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                int iValue = DWMNCRP_ENABLED;
                // 4 is the size of the int. A nonzero HRESULT means the policy was not set, so the
                // frame is not extended either.
                if (DwmSetWindowAttribute(hwnd, DWMWA_NCRENDERING_POLICY, ref iValue, 4) != 0)
                    return;

                // A one pixel frame in the client area lets the window manager draw the shadow
                Margins margins = new Margins { Left = 1, Right = 1, Top = 1, Bottom = 1 };
                // The result is ignored: if this fails, the window simply has no shadow.
                DwmExtendFrameIntoClientArea(hwnd, ref margins);
            }
            catch (DllNotFoundException)
            {
                // No desktop window manager (before Vista): no shadow
            }
        }
    }
}
