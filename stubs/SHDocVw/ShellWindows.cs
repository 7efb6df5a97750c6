// Stand-in for the Windows shell's COM library SHDocVw (not served): plain types that let the caller run.
// It lists no open browser window, so the caller starts the browser itself.
using System.Collections;
using System.Collections.Generic;

namespace SHDocVw
{
    public interface InternetExplorer
    {
        string Name { get; }
        bool Visible { get; set; }
        int HWND { get; }

        void Navigate(string url, object flags);
    }

    public interface ShellWindows : IEnumerable
    {
    }

    public class ShellWindowsClass : ShellWindows
    {
        public IEnumerator GetEnumerator()
        {
            return new List<InternetExplorer>().GetEnumerator();
        }
    }
}
