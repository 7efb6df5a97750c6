using System;
using System.Diagnostics;

namespace VMS
{
    /// <summary>
    /// A third-party program that the CMS starts (the "tpp" file: a display and the programs to show on it).
    /// </summary>
    public class App
    {
        private const int START_WAIT_TIME = 10000;

        public string Path { get; private set; }
        public string Arguments { get; private set; }
        public Process Process { get; private set; }

        public App(string path, string arguments)
        {
            Path = path;
            Arguments = arguments;
        }

        /// <summary>
        /// Starts the program and waits until its window can take input.
        /// </summary>
        public void StartApp()
        {
            Process = new Process();
            Process.StartInfo.FileName = Path;
            Process.StartInfo.Arguments = Arguments;
            Process.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(Path);
            Process.Start();
            try
            {
                Process.WaitForInputIdle(START_WAIT_TIME);
            }
            catch (InvalidOperationException)
            {
                // a program without a window
            }
        }
    }
}
