/*
 * Drives the example console programs through ConsoleProgram, and starts SyreLixExample with
 * Process, each against a DeviceStandIn on COM3 in a new temporary directory. A scripted run
 * chains SendAfter calls. The int each call returns is passed as the start of the next call, so
 * the expected texts must appear in the order given. A call with an empty string only waits for
 * its text. Each test deletes its directory after the using blocks have disposed the program and
 * the DeviceStandIn.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SyreLix.Tests
{
    /// <summary>
    /// The console programs run for real in a pseudo-terminal against the device stand-in, each in a
    /// working directory of its own where COM3 is the only port.
    /// </summary>
    public class ConsoleProgramTests
    {
        /// <summary>
        /// Escape sequence a terminal sends for the right arrow key in application cursor mode.
        /// </summary>
        private const string RIGHT_ARROW = "\x1bOC";

        private static string NewDirectory()
        {
            // A random name under the temporary path keeps the tests from sharing a working
            // directory.
            string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            return directory;
        }

        [Fact]
        public void HelloWorldOpensThePortAndMovesTheAxis()
        {
            string directory = NewDirectory();
            using (new DeviceStandIn("COM3", "1 2 3", directory))
            using (var program = new ConsoleProgram(DeviceStandIn.Program("MD3HelloWorld", "MD3HelloWorld.exe"), directory))
            {
                const string prompt = "refresh the menu: ";
                // An arrow key before the port is open moves nothing.
                int at = program.SendAfter(prompt, 0, RIGHT_ARROW);
                at = program.SendAfter(prompt, at, "a");
                at = program.SendAfter("[COM3]", at, "\r");
                at = program.SendAfter(prompt, at, "d");
                // Waiting for the status to read Communicating makes sure the port is open before
                // the speed and step keys are sent.
                at = program.SendAfter("Connected..............: Communicating", at, "i");
                at = program.SendAfter("speed to 10000: ", at, "\r");
                at = program.SendAfter("I. Speed..................: 10000", at, "j");
                at = program.SendAfter("steps to move to 1000: ", at, "2000\r");
                at = program.SendAfter(prompt, at, RIGHT_ARROW);
                // The two Moving checks show that the arrow key started a move once the port was
                // open, and that the move ran to its end before q was sent.
                at = program.SendAfter("T. Stop motion............: Moving", at, "");
                at = program.SendAfter("T. Stop motion............: Not Moving", at, "q");
                program.SendAfter("Closing application.", at, "");
                Assert.True(program.WaitForExit());
                // This covers the arrow key sent before the port was opened: it must not have
                // printed an is-not-open message anywhere in the run.
                Assert.DoesNotContain("is not open", program.Output);
            }
            Directory.Delete(directory, true);
        }

        [Fact]
        public void MultiAxisConsoleRunsBothExamples()
        {
            string directory = NewDirectory();
            using (new DeviceStandIn("COM3", "1 2 3", directory))
            using (var program = new ConsoleProgram(DeviceStandIn.Program("MD3MultiAxisConsole", "MD3MultiAxisConsole.exe"), directory))
            {
                // Enter accepts COM3 at the port prompt. The empty sends after it only wait for
                // each line that the two examples print in turn.
                int at = program.SendAfter("[COM3]", 0, "\r");
                at = program.SendAfter("ScanDevices found 3 MD3(s).", at, "");
                at = program.SendAfter("Set StepsToMove on Devices[1]: 2000", at, "");
                at = program.SendAfter("Move completed", at, "");
                at = program.SendAfter("Press any key to continue.", at, " ");
                at = program.SendAfter("MD3 with address: 0 is ready.", at, "");
                at = program.SendAfter("Found MD3 with address: 2.", at, "");
                at = program.SendAfter("Pinging addresses found 2 device(s).", at, "");
                at = program.SendAfter("Move completed", at, "");
                program.SendAfter("Press any key to quit.", at, " ");
                Assert.True(program.WaitForExit());
            }
            Directory.Delete(directory, true);
        }

        [Fact]
        public void TheLibraryExampleListsTheDevicesAndTheNewerVersion()
        {
            string directory = NewDirectory();
            using (new DeviceStandIn("COM3", "1 2", directory))
            {
                string example = DeviceStandIn.Program(Path.Combine("SyreLix", "example"), "SyreLixExample.exe");
                // The example gets the updates.xml beside its executable and the port name as
                // arguments. It runs in the test's directory, so it sees the DeviceStandIn's COM3.
                var program = Process.Start(new ProcessStartInfo("mono", example + " " + Path.Combine(Path.GetDirectoryName(example), "updates.xml") + " COM3")
                {
                    WorkingDirectory = directory,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                });
                // Standard output is read to its end before WaitForExit, so the child never blocks
                // on a full output pipe.
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();

                Assert.Contains("MD3 connected on COM3; 3 device(s) on the bus.", output);
                Assert.Contains("  MD3 at address 2 on COM3, serial number 20002.", output);
                Assert.Contains("Version 1.1.0.0 is available at http://localhost/downloads/SyreLixExample-1.1.0.zip.", output);
            }
            Directory.Delete(directory, true);
        }
    }
}
