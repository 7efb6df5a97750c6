/*
 * Starts the WPF application only when no other process named "HealthCheck" is running. It passes
 * up to three command-line arguments, in order, to MainWindow; if a duplicate is found, Main
 * returns without showing anything.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace HealthCheck
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        private static MainWindow mainWindow = null;

        #region 建構與Main
        /*-----------------------------------建構與Main-----------------------------------------*/

        private App()
        {
            InitializeComponent();
        }

        [STAThread]
        static void Main(string[] args)
        {
            if (!IsProcessRunning("HealthCheck"))
            {
                // These defaults apply when fewer arguments are given. For example, a single
                // argument "3" gives group "3", DVR "1" and language "English".
                string strGroupIdx = "0";
                string strDVRIdx = "1";
                string strLang = "English";

                if (args.Length > 0)
                    strGroupIdx = args[0];
                if (args.Length > 1)
                    strDVRIdx = args[1];
                if (args.Length > 2)
                    strLang = args[2];

                App app = new App();
                mainWindow = new MainWindow(strGroupIdx, strDVRIdx, strLang);
                app.Run(mainWindow);
            }
        }
        #endregion

        public static bool IsProcessRunning(string strProcessName)
        {
            bool isRunning = false;
            int iCnt = 0;
            Process[] localByName = Process.GetProcesses();

            for (int i = 0; i < localByName.Length; i++)
            {
                // An entry whose name cannot be read is written to debug output and left out of
                // the count.
                try
                {
                    if (localByName[i].ProcessName == strProcessName)
                        iCnt++;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }

            // GetProcesses includes the calling process, so one match can be this instance itself.
            // Only a second match counts as already running.
            if (iCnt > 1)
                isRunning = true; // program with same name detected

            return isRunning;
        }
    }
}
