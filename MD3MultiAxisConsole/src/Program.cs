using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using SyreLix;

namespace MD3MultiAxisConsole
{
    class Program
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern uint QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);

        static void Main(string[] args)
        {
            // Create a list of COM Port names from 1 to 255 and check if they exist.
            string portName = GetComPort();

            if (string.IsNullOrWhiteSpace(portName))
            {
                Console.WriteLine("Invalid COM port selected. Attach MD3 COM port adapter and try againg.");
                return;
            }

            RunMasterExample(portName);

            Console.WriteLine("RunMasterExample complete. Press any key to continue.");

            // Waiting on KeyAvailable before ReadKey(true) pauses until a key is pressed, and the
            // key is then read without being echoed.
            while (!Console.KeyAvailable)
            {
                System.Threading.Thread.Sleep(10);
            }
            Console.ReadKey(true); // Clear the key.

            RunSharedPortExample(portName);

            Console.WriteLine("RunSharedPortExample complete. Press any key to quit.");

            while (!Console.KeyAvailable)
            {
                System.Threading.Thread.Sleep(10);
            }
            Console.ReadKey(true); // Clear the key.
        }

        private static string GetComPort()
        {
            List<string> comPorts = new List<string>();
            // The buffer is cleared before each query so a name from an earlier port cannot be
            // left over in it.
            var queryResult = new StringBuilder(1024);

            for (int i = 1; i <= 255; i++)
            {
                string port = "COM" + i.ToString();
                queryResult.Clear();
                // QueryDosDevice returns the number of characters it stored, so a result of 0
                // means no device with that name exists and the port is skipped.
                if (QueryDosDevice(port, queryResult, queryResult.Capacity) > 0)
                    comPorts.Add(port);
            }

            // No ports, return here.
            if (comPorts.Count == 0)
                return string.Empty;

            // Interactive selection.
            int selected = 0;
            // Since the list is not empty here, selected always points at a valid entry and the
            // arrow keys wrap around at both ends.
            while (true)
            {
                // Starting with a carriage return redraws the same console line on each key press.
                // The trailing spaces cover text left over from a longer earlier line.
                Console.Write("\rPort: ");
                for (int i = 0; i < comPorts.Count; i++)
                {
                    if (i > 0) Console.Write("   ");
                    if (i == selected)
                        WriteSelectedPort(comPorts[i]);
                    else
                        Console.Write(comPorts[i]);

                }
                Console.Write("   ({0}/{1} Left/Right, Enter, Esc to Exit)   ", selected + 1, comPorts.Count);
                ConsoleKey key = Console.ReadKey(true).Key; // Note ReadKey does not allow alt or shift.
                if (key == ConsoleKey.Enter)
                {
                    Console.WriteLine();
                    return comPorts[selected];
                }
                else if (key == ConsoleKey.Escape)
                {
                    Console.WriteLine();
                    return string.Empty;
                }
                else if (key == ConsoleKey.LeftArrow)
                    selected = (selected == 0) ? comPorts.Count - 1 : selected - 1;
                else if (key == ConsoleKey.RightArrow)
                    selected = (selected + 1 == comPorts.Count) ? 0 : selected + 1;
                else if (key == ConsoleKey.Home)
                    selected = 0;
                else if (key == ConsoleKey.End)
                    selected = comPorts.Count - 1;
            }
        }

        private static void WriteSelectedPort(string port)
        {
            // The current colours are saved so only the selected port is highlighted and the
            // console is left as it was.
            var fg = Console.ForegroundColor;
            var bg = Console.BackgroundColor;
            Console.ForegroundColor = ConsoleColor.White;
            Console.BackgroundColor = ConsoleColor.DarkCyan;
            Console.Write("[{0}]", port);
            Console.ForegroundColor = fg;
            Console.BackgroundColor = bg;
        }

        /// <summary>
        /// Create a master MD3 object that creates and controls a queue of inactive MD3 objects.
        /// </summary>
        /// <param name="portName"><see cref="MD3"/> serial port name.</param>
        private static void RunMasterExample(string portName)
        {
            // Create a reference MD3 that instantiates a serial port.
            Console.WriteLine($"Creating a parent MD3 object on {portName} using address 0...");
            // This object opens the serial port at 9600 baud. The devices it finds are reached
            // through it, and closing it at the end ends the session.
            MD3 master = new MD3(0, portName,9600);

            // Scan 3 MD3 on the portName. Adjust as needed.
            // Skip broadcast scan as we will be reading Steps to issue a move.
            // The MD3 Scan Wizard can help you determine unit addresses.
            Console.WriteLine($"Scan for MD3 devices on {portName}...");
            // The scan covers only addresses 1 to 3 and stops after three devices, so Devices
            // holds at most three entries and index 0 is address 1.
            master.ScanSettings.AddressStart = 1;
            master.ScanSettings.AddressEnd = 3;
            master.ScanSettings.ScanAddressRange = true;
            master.ScanSettings.LimitDeviceCount = 3;
            master.ScanDevices();

            // Print the results.
            Console.WriteLine($"ScanDevices found {master.DeviceCount} MD3(s).");
            const int allRegisterCount = 32;
            foreach (MD3 device in master.Devices)
            {
                // Read all registers with two consequtive commands.
                byte half = (byte)(allRegisterCount / 2);
                // ExtendedTimeout is set before the first read and cleared after the second, so
                // both bulk reads run with the longer timeout.
                device.ExtendedTimeout = true;
                device.ReadAllRegisters(0, half, true);
                device.ReadAllRegisters(half, (byte)(allRegisterCount - half), true);
                device.ExtendedTimeout = false;

                Console.WriteLine($"Found MD3 with address: {device.Address}.");
                Console.WriteLine($"              StepsToMove: {device.StepsToMove}.");
                Console.WriteLine($" AccelerationDeceleration: {device.AccelerationDeceleration}.");
                Console.WriteLine($"                    Speed: {device.Speed}.");
            }

            // Setting the steps on the device object requires the address of the device be set.
            if (master.DeviceCount > 0)
            {
                ((MD3)master.Devices[0]).StepsToMove = 1000;
                Console.WriteLine($"Set StepsToMove on Devices[0]: {((MD3)master.Devices[0]).StepsToMove}");
                if (master.DeviceCount > 1)
                {
                    ((MD3)master.Devices[1]).StepsToMove = 2000;
                    Console.WriteLine($"Set StepsToMove on Devices[1]: {((MD3)master.Devices[1]).StepsToMove}");
                }

                // Setting the steps with the master uses its address.
                Console.WriteLine("Use Master device with Broadcast address to set StepsToMove to 2500");
                // This write uses the master's address 0, so the printout that follows shows
                // whether the per-device values changed after the broadcast.
                master.StepsToMove = 2500;
                Console.WriteLine($"Set StepsToMove on Devices[0]: {((MD3)master.Devices[0]).StepsToMove}");
                if (master.DeviceCount > 1)
                {
                    Console.WriteLine($"Set StepsToMove on Devices[1]: {((MD3)master.Devices[1]).StepsToMove}");
                }

                // Move the steps that were set and wait for move to finish.
                Console.WriteLine($"Issuing Move of {master.StepsToMove} steps on all axes.");
                // Move is set on the master, address 0, so every axis starts together with the
                // step counts set above.
                master.Move = true;
                ((MD3)master.Devices[0]).ReadRegister(MD3.Register.MovementStatus); // Make status quick.
                if (master.DeviceCount > 1)
                {
                    ((MD3)master.Devices[1]).ReadRegister(MD3.Register.MovementStatus); // Make status quick.
                }
                // Both axes must be idle to count as done; with one device the second test is
                // treated as met, so a single axis never blocks completion.
                bool done = (((MD3)master.Devices[0]).IsIdle && (master.DeviceCount > 1 ? ((MD3)master.Devices[1]).IsIdle : true));
                var timeStart = DateTime.Now;
                DateTime timeLimit = timeStart.AddSeconds(6);
                // The loop polls with no sleep, so the serial traffic sets its pace. It ends when
                // both axes are idle or six seconds have passed, whichever comes first.
                while (timeLimit > DateTime.Now && !done)
                {
                    ((MD3)master.Devices[0]).ReadRegister(MD3.Register.MovementStatus); // Make status quick.
                    if (master.DeviceCount > 1)
                    {
                        ((MD3)master.Devices[1]).ReadRegister(MD3.Register.MovementStatus); // Make status quick.
                    }
                    done = (((MD3)master.Devices[0]).IsIdle && (master.DeviceCount > 1 ? ((MD3)master.Devices[1]).IsIdle : true));
                }
                var elapsedTime = DateTime.Now - timeStart;
                if (done)
                {
                    // Seconds is the seconds part of the span, not its total, so a time of one
                    // minute or more would print wrongly; the six second limit keeps the value
                    // below that.
                    Console.WriteLine($"Move completed in {elapsedTime.Seconds}.{elapsedTime.Milliseconds:D3} seconds.");
                }
                else
                {
                    // When finished, stop the unit.
                    master.Stop = true;
                    Console.WriteLine($"Stopping all axes after {elapsedTime.Seconds}.{elapsedTime.Milliseconds:D3} seconds.");
                }
            }

            Console.WriteLine("Closing MD3(s).");
            master.Close();
        }

        /// <summary>
        /// Create multiple MD3 objects that share a single port.
        /// </summary>
        /// <param name="portName"><see cref="MD3"/> serial port name.</param>
        private static void RunSharedPortExample(string portName)
        {
            // Create MD3 objects as separate objects with the same port.
            Console.WriteLine($"Creating an array of three MD3s...");
            MD3[] md3 = new MD3[3];
            Console.WriteLine($"Creating two an MD3 object array...");
            md3[0] = new MD3(0, portName, 9600);
            // Objects 1 and 2 reuse the port opened by md3[0] instead of opening their own, so all
            // three share one line.
            md3[1] = new MD3(1, md3[0].SerialPort);
            md3[2] = new MD3(2, md3[0].SerialPort);

            // Ping all 3 addresses to see which devices are setup.
            // If more than one device is setup with the same address, it may be very confused.
            const int allRegisterCount = 32;
            // pingCount includes any address that answers. The move code below assumes the
            // responders are md3[1] and then md3[2].
            int pingCount = 0;
            foreach (MD3 device in md3)
            {
                // Address 0 is not expected to answer a ping, so a failed ping there is reported
                // as ready, not as not responding.
                if (device.Ping())
                {
                    // Read all registers with two consequtive commands.
                    byte half = (byte)(allRegisterCount / 2);
                    device.ExtendedTimeout = true;
                    device.ReadAllRegisters(0, half, true);
                    device.ReadAllRegisters(half, (byte)(allRegisterCount - half), true);
                    device.ExtendedTimeout = false;

                    Console.WriteLine($"Found MD3 with address: {device.Address}.");
                    Console.WriteLine($"              StepsToMove: {device.StepsToMove}.");
                    Console.WriteLine($" AccelerationDeceleration: {device.AccelerationDeceleration}.");
                    Console.WriteLine($"                    Speed: {device.Speed}.");

                    ++pingCount;
                }
                else
                {
                    // Read from 0 address.
                    if (device.Address == 0)
                    {
                        Console.WriteLine($"MD3 with address: {device.Address} is ready.");
                    }
                    else
                    {
                        Console.WriteLine($"MD3 with address: {device.Address} is not responding.");
                    }
                }
            }

            // When only address 2 answered, it takes md3[1]'s place, so the move below goes to it.
            if (pingCount == 1 && md3[2].IsCommunicating)
            {
                Array.Reverse(md3, 1, 2);
            }

            // Move some steps.
            if (pingCount > 0)
            {
                Console.WriteLine($"Pinging addresses found {pingCount} device(s).");
                // The step counts go to addresses 1 and 2 only. The move is then issued through
                // md3[0] at address 0.
                md3[1].StepsToMove = -2500;
                if (pingCount > 1)
                {
                    md3[2].StepsToMove = -2500;
                }

                // Move the steps that were set and wait for move to finish.
                Console.WriteLine($"Issuing Move of {md3[1].StepsToMove} steps on all axes.");
                md3[0].Move = true;
                md3[1].ReadRegister(MD3.Register.MovementStatus); // Make the motor status quick.
                if (pingCount > 1)
                {
                    md3[2].ReadRegister(MD3.Register.MovementStatus); // Make the motor status quick.
                }
                bool done = false;
                DateTime timeStart = DateTime.Now;
                DateTime timeLimit = timeStart.AddSeconds(6);
                while (timeLimit > DateTime.Now && !done)
                {
                    md3[1].ReadRegister(MD3.Register.MovementStatus); // Make the motor status quick.
                    if (pingCount > 1)
                    {
                        md3[2].ReadRegister(MD3.Register.MovementStatus); // Make the motor status quick.
                    }
                    // When only one device answered, md3[2] is not checked and its result counts
                    // as idle.
                    done = (md3[1].IsIdle && (pingCount > 1 ? md3[2].IsIdle : true));
                }
                var elapsedTime = DateTime.Now.Subtract(timeStart);
                if (done)
                {
                    Console.WriteLine($"Move completed in {elapsedTime.Seconds}.{elapsedTime.Milliseconds:D3} seconds.");
                }
                else
                {
                    // If we exited prematurely, stop the unit.
                    md3[0].Stop = true;
                    Console.WriteLine($"Stopping all axes after {elapsedTime.Seconds}.{elapsedTime.Milliseconds:D3} seconds.");
                }
            }

            // The last MD3 object to get closed will close the port.
            // All other MD3 objects will recieve a 'port closed' exception when they attempt to communicate.
            Console.WriteLine("Closing MD3(s).");
            // Only md3[0] is closed here. Whether the shared port stays open depends on the other
            // objects, as the note above says.
            md3[0].Close();
        }
    }
}
