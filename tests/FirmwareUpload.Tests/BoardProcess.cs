using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace FirmwareUpload.Tests
{
    /// <summary>
    /// Runs stubs/board.py, found above the tests' folder, and stops it on Dispose.
    /// </summary>
    sealed class BoardProcess : IDisposable
    {
        public readonly string Port;
        public readonly string OutFile = Path.GetTempFileName();
        private readonly Process mProcess;

        public BoardProcess(string options = "")
        {
            string top = Environment.CurrentDirectory;
            while (!File.Exists(Path.Combine(top, "stubs/board.py")))
                top = Path.GetDirectoryName(top);
            ProcessStartInfo start = new ProcessStartInfo("python3", top + "/stubs/board.py --out " + OutFile + " " + options);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            mProcess = Process.Start(start);
            Port = mProcess.StandardOutput.ReadLine();
        }

        // SIGSTOP: the board answers nothing until Resume
        public void Pause()
        {
            kill(mProcess.Id, 19);
        }

        public void Resume()
        {
            kill(mProcess.Id, 18);
        }

        public void Dispose()
        {
            // SIGTERM, so that the board removes its --link; a paused board takes it once resumed
            kill(mProcess.Id, 15);
            Resume();
            mProcess.WaitForExit(5000);
            File.Delete(OutFile);
        }

        [DllImport("libc")]
        private static extern int kill(int pid, int signal);
    }
}
