// Stand-in for the Windows shell's COM library SHDocVw (not served): the shell's own COM types (their interface and
// class ids from exdisp.h), with only the members called, reached through IDispatch. Where the shell runs,
// ShellWindowsClass lists its open browser windows; nothing here works without it.
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SHDocVw
{
    // IWebBrowser2
    [ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface InternetExplorer
    {
        string Name { get; }
        bool Visible { get; set; }
        int HWND { get; }

        /// <summary>
        /// URL and flags only; SHDocVw's Navigate also takes frame, post data and headers.
        /// </summary>
        void Navigate(string url, object flags);
    }

    // IShellWindows; its windows are enumerated through _NewEnum
    [ComImport, Guid("85CB6900-4D95-11CF-960C-0080C7F4EE85"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
     CoClass(typeof(ShellWindowsClass))]
    public interface ShellWindows : IEnumerable
    {
        [DispId(-4)]
        new IEnumerator GetEnumerator();
    }

    // CLSID_ShellWindows
    [ComImport, Guid("9BA05972-F6A8-11CF-A442-00A0C90A8F39"), ClassInterface(ClassInterfaceType.None)]
    public class ShellWindowsClass : ShellWindows
    {
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern IEnumerator GetEnumerator();
    }
}
