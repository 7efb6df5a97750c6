using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VMS
{
    /// <summary>
    /// A display of the computer and the third-party programs placed on it, each maximised there.
    /// </summary>
    public class Display
    {
        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int SW_RESTORE = 9;
        private const int SW_MAXIMIZE = 3;

        public Screen Screen { get; private set; }

        public Display(Screen screen)
        {
            Screen = screen;
        }

        /// <summary>
        /// Moves the started program's main window onto this display and maximises it there.
        /// </summary>
        public void AddApp(App app)
        {
            // No process, or one that has ended, has no window to move.
            if (app.Process == null || app.Process.HasExited)
                return;

            // Process caches MainWindowHandle; without Refresh a handle read earlier, possibly
            // zero while the program was still starting, would be reused.
            app.Process.Refresh();
            IntPtr handle = app.Process.MainWindowHandle;
            // Zero while the program has no main window yet; the window is then left where it is.
            if (handle == IntPtr.Zero)
                return;

            // The window is restored before the move, and maximising afterwards fills the display
            // it now lies on.
            ShowWindow(handle, SW_RESTORE);
            MoveWindow(handle, Screen.WorkingArea.X, Screen.WorkingArea.Y, Screen.WorkingArea.Width, Screen.WorkingArea.Height, true);
            ShowWindow(handle, SW_MAXIMIZE);
        }
    }
}
