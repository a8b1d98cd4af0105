using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SyreLix.Tests
{
    /// <summary>
    /// Runs the MD3 device stand-in (stubs/md3_device.py) on a port name in a working directory.
    /// </summary>
    internal sealed class DeviceStandIn : IDisposable
    {
        public static readonly string Root = FindRoot();

        private readonly Process mProcess;

        public DeviceStandIn(string portName, string arguments, string workingDirectory = null)
        {
            workingDirectory = workingDirectory ?? Environment.CurrentDirectory;
            string link = Path.Combine(workingDirectory, portName);
            mProcess = Process.Start(new ProcessStartInfo("python3",
                Path.Combine(Root, "stubs", "md3_device.py") + " " + portName + " " + arguments)
            {
                WorkingDirectory = workingDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            mProcess.StandardOutput.ReadLine();
            Xunit.Assert.True(File.Exists(link), "the stand-in did not link " + link);
        }

        public void Dispose()
        {
            // SIGTERM lets the stand-in remove its link.
            Process.Start("kill", mProcess.Id.ToString()).WaitForExit();
            mProcess.WaitForExit();
        }

        public static string Program(string folder, string name)
        {
            return Path.Combine(Root, folder, "bin", "Debug", "net48", name);
        }

        private static string FindRoot()
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(directory, "MD3.slnx")))
                directory = Path.GetDirectoryName(directory);
            return directory;
        }
    }

    /// <summary>
    /// Runs a console program under mono in a pseudo-terminal (script), with the kernel32 stand-in
    /// preloaded, so that keys can be sent and the screen read.
    /// </summary>
    internal sealed class ConsoleProgram : IDisposable
    {
        private readonly Process mProcess;
        private readonly StringBuilder mOutput = new StringBuilder();

        public ConsoleProgram(string program, string workingDirectory)
        {
            var info = new ProcessStartInfo("script", "-qfec \"mono " + program + "\" /dev/null")
            {
                WorkingDirectory = workingDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(DeviceStandIn.Root, "stubs", "libkernel32.so");
            info.EnvironmentVariables["TERM"] = "xterm";
            mProcess = Process.Start(info);
            // Prompts end without a new line, so the screen is read as it comes.
            new Thread(() =>
            {
                var buffer = new char[4096];
                int count;
                while ((count = mProcess.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
                    lock (mOutput) mOutput.Append(buffer, 0, count);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// What the program wrote, without the terminal's escape sequences.
        /// </summary>
        public string Output
        {
            get { lock (mOutput) return Regex.Replace(mOutput.ToString(), @"\x1b(\[[0-9;?]*[A-Za-z]|[=>])", ""); }
        }

        /// <summary>
        /// Sends keys once the screen shows text (counted from the output's offset), then returns the
        /// offset after it. Arrow keys are sent as the terminal's application keys, such as "\x1bOC".
        /// </summary>
        public int SendAfter(string text, int offset, string keys)
        {
            DateTime limit = DateTime.Now.AddSeconds(30);
            int found;
            while ((found = Output.IndexOf(text, offset, StringComparison.Ordinal)) < 0)
            {
                if (DateTime.Now > limit || mProcess.HasExited)
                    throw new TimeoutException("Waited for \"" + text + "\" in:\n" + Output.Substring(offset));
                Thread.Sleep(50);
            }
            mProcess.StandardInput.Write(keys);
            mProcess.StandardInput.Flush();
            return found + text.Length;
        }

        public bool WaitForExit()
        {
            return mProcess.WaitForExit(30000);
        }

        public void Dispose()
        {
            if (!mProcess.HasExited)
                mProcess.Kill();
        }
    }
}
