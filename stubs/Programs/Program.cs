// Stand-in for the maker's other programs that the CMS starts from its folder (players and host programs: BlockLive.exe,
// AdvFullPlayback.exe, RecordSetting\RecordSetting.exe, ...; the names are listed in 001_CMS/src/VMS.csproj, which copies
// this program under each of them). A plain window that shows the name it was started as and the arguments it was given,
// and stays until it is closed or ended. It is made at once, so that the CMS can wait on it (WaitForInputIdle) and embed
// it by its MainWindowHandle.
using System;
using System.IO;
using System.Windows.Forms;

namespace StandIns
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string strName = Path.GetFileName(Application.ExecutablePath);
            Form form = new Form { Text = strName, Width = 480, Height = 240 };
            form.Controls.Add(new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Text = string.Format("{0}{1}{2}", strName, Environment.NewLine, string.Join(Environment.NewLine, args))
            });
            Application.Run(form);
        }
    }
}
