using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace VMS
{
    public static class Extension
    {
        /// <summary>
        /// The display that holds the larger part of the window.
        /// </summary>
        public static Screen GetScreen(this Window window)
        {
            // Screen.FromHandle returns the nearest display when the window lies on none.
            return Screen.FromHandle(new WindowInteropHelper(window).Handle);
        }
    }
}
