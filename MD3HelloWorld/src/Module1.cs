/*
 * Runs an interactive console menu that configures and moves one MD3 device over a serial port,
 * using a single static MD3 instance that every method shares. The static constructor creates that
 * instance, and the property setter hooks its error event so that device errors land in
 * mLastError. Main draws the menu and then hands control to RunProcessLoop, which maps each key to
 * a prompt helper or a direct device command and redraws the menu after every key. Each prompt
 * helper reads one line, replaces out-of-range or unparsable input with a fixed default, and
 * writes the result to the device only while the port is open. Moves started with the arrow keys
 * block in WaitUntilDoneMoving, which polls the device until it is idle or the user presses Q.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using SyreLix;

namespace MD3HelloWorld
{
    static class Module1
    {
        /// <summary>
        /// Runs before any member is used: it creates the device through the property setter so the
        /// error handler is attached, and it records the console's starting colour so DisplayValue
        /// can restore it.
        /// </summary>
        static Module1()
        {
            MyMD3 = new MD3();
            DefaultForegroundColor = Console.ForegroundColor;
            ForegroundColor = ConsoleColor.Cyan;
        }
        /// <summary>
        /// Every method goes through this property rather than the field, so replacing the instance
        /// always moves the OnError subscription to the new object.
        /// </summary>
        static MD3 MyMD3
        {
            get
            {
                return _MyMD3;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Delegates compare equal by target and method, so this new delegate removes the
                // one added on an earlier set; without the removal, the old instance would keep
                // writing into mLastError. Synchronized locks on the type for static members, so
                // two concurrent sets cannot both attach.
                ErrorMessageEventHandler evt = new ErrorMessageEventHandler(OnError);
                if (_MyMD3 != null)
                    _MyMD3.OnError -= evt;
                _MyMD3 = value;
                if (_MyMD3 != null)
                    _MyMD3.OnError += evt;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static MD3 _MyMD3;

        /// <summary>
        /// Step added to or taken from Speed by each Up or Down arrow press.
        /// </summary>
        private const int JOG_SPEED_CHANGE = 100;
        /// <summary>
        /// Written to the Command register by the arrow-key moves; it shares the value 1 with the
        /// EEPROM save constant below, but the two go to different registers.
        /// </summary>
        private const uint COMMAND_BACKGROUND_UNTIL_STEPS = 1;
        /// <summary>
        /// Written to the Command register by V and after every jog-speed change, so the device
        /// runs at the current Speed.
        /// </summary>
        private const uint COMMAND_MOVE_WITH_SPEED = 2;
        /// <summary>
        /// Value written to the SaveParameters register by WriteEEPROM.
        /// </summary>
        private const uint COMMAND_SAVE_USER_PARAMETERS_TO_EEPROM = 1;
        /// <summary>
        /// Last error text shown at menu item E; OnError, Initialize and the clear-errors key all
        /// overwrite it.
        /// </summary>
        private static string mLastError;

        /// <summary>
        /// Captured once in the static constructor; DisplayValue switches back to it after printing
        /// each value in cyan.
        /// </summary>
        private static ConsoleColor DefaultForegroundColor;
        private static ConsoleColor ForegroundColor;

        /// <summary>
        /// Win32 call used by GetComPort to test whether a COMn device name exists; it returns 0
        /// when the name cannot be resolved.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint QueryDosDevice(string deviceName, StringBuilder targetPath, int maxLength);

        /// <summary>
        /// The process has a single flow: draw the menu, run the key loop until it returns, then
        /// shut the device down.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            PrintMenu();
            RunProcessLoop();

            Console.WriteLine();
            Console.WriteLine("Closing application.");
            // The loop can end during a move when Q is pressed in WaitUntilDoneMoving, so Stop is
            // set while the port is still open, ahead of Close.
            if (MyMD3.IsOpen)
            {
                MyMD3.Stop = true;
                MyMD3.Close();
            }
        }

        /// <summary>
        /// Handler for the device's error event; it only stores the message, and the next menu
        /// redraw shows it.
        /// </summary>
        public static void OnError(ErrorMessageEventArgs args)
        {
            mLastError = args.Message;
        }

        /// <summary>
        /// Clears the whole console first, so every prompt and menu starts on an empty screen.
        /// </summary>
        private static void PrintHeader()
        {
            Console.Clear();
            Console.WriteLine("+-----------------------------------------------------+");
            Console.WriteLine("| MD3 Hello World using Visual Basic.net              |");
            Console.WriteLine("+-----------------------------------------------------+");
        }

        /// <summary>
        /// Items A to E are always listed; F to V and the arrow-key help appear only while the
        /// device is communicating, which matches the keys RunProcessLoop accepts.
        /// </summary>
        private static void PrintMenu()
        {
            PrintHeader();

            // Rereads MovementStatus, DriverEnable and ErrorStatus before each redraw, so the
            // settings shown are the ones currently on the device.
            if (MyMD3.IsOpen)
               MyMD3.ReadAllRegisters((byte)MD3.Register.MovementStatus, 3, true);

            Console.Write("  A. PortName...............: ");
            DisplayValue(string.Format("{0}", MyMD3.PortName));

            Console.Write("  B. BaudRate...............: ");
            DisplayValue(string.Format("{0}", MyMD3.BaudRate));

            Console.Write("  C. Address................: ");
            DisplayValue(string.Format("{0}", MyMD3.Address));

            Console.WriteLine();

            Console.Write("  D. Open | Close Port......: ");
            DisplayValue(string.Format("{0}", ((MyMD3.IsOpen) ? "Opened" : "Closed")));

            Console.Write("     Connected..............: ");
            DisplayValue(string.Format("{0}", ((MyMD3.IsCommunicating) ? "Communicating" : "Not Communicating")));

            Console.WriteLine();

            Console.Write("  E. Clear Errors...........: ");
            DisplayValue(mLastError);

            if (MyMD3.IsCommunicating)
            {
                Console.Write("  F. Phase Current (amps)...: ");
                // The device holds a phase current index, converted to amps here; an index outside
                // 5..30 shows as 0.
                DisplayValue(Convert.ToString(GetPhaseCurrentParameterToAmps(MyMD3.MotorPhaseCurrentIndex)));

                Console.Write("  G. Microstepping..........: ");
                DisplayValue(GetMicrosteppingIndexToString(MyMD3.MicroSteppingIndex));

                Console.Write("  H. Acceleration...........: ");
                DisplayValue(Convert.ToString(MyMD3.AccelerationDeceleration));

                Console.Write("  I. Speed..................: ");
                DisplayValue(Convert.ToString(MyMD3.Speed));

                Console.Write("  J. Steps to Move..........: ");
                DisplayValue(Convert.ToString(MyMD3.StepsToMove));

                Console.WriteLine();
                Console.WriteLine("  Home Settings..............");

                Console.Write("  K. Home on Startup........: ");
                DisplayValue(Convert.ToString(MyMD3.HomeOnStartup));

                Console.Write("  L. Home Direction.........: ");
                // Index 0 shows as Forward and any other value shows as Reverse.
                DisplayValue(Convert.ToString((MyMD3.HomingDirectionIndex == 0) ? "Forward" : "Reverse"));

                Console.Write("  M. Pre-Home Offset........: ");
                DisplayValue(Convert.ToString(MyMD3.PreHomeOffset));

                Console.Write("  N. Home Offset............: ");
                DisplayValue(Convert.ToString(MyMD3.HomeOffset));

                Console.Write("  O. Speed Divisor..........: ");
                // The divisor is stored as a power-of-two exponent, so index 3 shows as 8.
                DisplayValue(Convert.ToString(Math.Pow(2, MyMD3.HomingSpeedDivisorIndex)));

                Console.Write("  P. Detection Mode.........: ");
                DisplayValue(GetHomingDetectionModeIndexToString(MyMD3.HomingModeIndex));

                Console.WriteLine("  R. Home");
                Console.WriteLine("  S. Save Settings to EEPROM");

                Console.WriteLine();

                Console.Write("  T. Stop motion............: ");
                DisplayValue(Convert.ToString((MyMD3.IsIdle) ? "Not Moving" : "Moving"));

                Console.Write("  U. Enable | Disable Driver: ");
                DisplayValue(Convert.ToString((MyMD3.DriverEnabled) ? "Enabled" : "Disabled"));

                Console.WriteLine("  V. Jog");

                Console.WriteLine();

                // Both lines print the magnitude with a fixed sign, matching the arrow handlers,
                // which force StepsToMove positive for Right and negative for Left.
                Console.WriteLine(string.Format("  -->. Right Arrow Key to Move Right {0} steps", MyMD3.StepsToMove));
                Console.WriteLine(string.Format("  <--. Left Arrow Key to Move Left: {0} steps", -MyMD3.StepsToMove));

                Console.WriteLine();

                Console.WriteLine("  /\\. Up Arrow Key to increase jog speed ");
                Console.WriteLine("  \\/. Down Arrow Key to decrease jog speed ");
            }

            Console.WriteLine();
            Console.WriteLine("  Q. Quit");
            Console.WriteLine();
            Console.Write("  Enter a menu item letter to change a setting or press Enter to refresh the menu: ");
        }

        /// <summary>
        /// A null value, such as mLastError before any error, prints as an empty line because
        /// string.Format writes a null argument as nothing.
        /// </summary>
        private static void DisplayValue(string data)
        {
            Console.ForegroundColor = ForegroundColor;
            Console.WriteLine(string.Format("{0}", data));
            Console.ForegroundColor = DefaultForegroundColor;
        }

        /// <summary>
        /// Reads one key per pass and dispatches it; the loop ends when Q returns at once, or when
        /// WaitUntilDoneMoving returns false after Q is pressed during a move.
        /// </summary>
        private static void RunProcessLoop()
        {
            bool loopProcess = true;
            ConsoleKeyInfo key;

            while (loopProcess)
            {
                key = Console.ReadKey();

                // Any key runs while the device is communicating. Otherwise only the keys A to E
                // (port, baud, address, open/close, clear errors) and Q are honoured. This works
                // because ConsoleKey values for letters are in alphabetical order; the arrow keys
                // lie below A, so they move no device that does not answer. Non-short-circuit | and
                // & are used, so every operand is evaluated, but each one is only a property read or
                // a comparison.
                if ((MyMD3.IsCommunicating) | (!(MyMD3.IsCommunicating) & key.Key >= ConsoleKey.A & key.Key < ConsoleKey.F) | key.Key == ConsoleKey.Q)
                {
                    switch (key.Key)
                    {
                        // Get the ComPort name
                        case ConsoleKey.A:
                            GetComPort();
                            break;

                        // Get the baud rate
                        case ConsoleKey.B:
                            GetBaudRate();
                            break;

                        // Get the address
                        case ConsoleKey.C:
                            GetAddress();

                            // A changed address on an open port calls Initialize again, so the
                            // registers shown come from the device at the new address.
                            if (MyMD3.IsOpen)
                                Initialize();
                            break;

                        // Close or open the port
                        case ConsoleKey.D:
                            if (MyMD3.IsOpen)
                            {
                                MyMD3.Close();
                            }
                            else
                            {
                                OpenAndInitializeMD3();
                            }
                            break;

                        // Clear the errors
                        case ConsoleKey.E:
                            // ClearErrors updates the library's error string, which is copied back
                            // so item E shows the state after clearing.
                            MyMD3.ClearErrors();
                            mLastError = MyMD3.LastErrorString;
                            break;

                        // Get the motor phase current
                        case ConsoleKey.F:
                            GetPhaseCurrentIndex();
                            break;

                        // Get microSteppingIndex
                        case ConsoleKey.G:
                            GetMicroSteppingIndex();
                            break;

                        // Get acceleration
                        case ConsoleKey.H:
                            GetAcceleration();
                            break;

                        // Get speed
                        case ConsoleKey.I:
                            GetSpeed();
                            break;

                        // Get steps to move
                        case ConsoleKey.J:
                            GetStepsToMove();
                            break;

                        // Home on startup
                        case ConsoleKey.K:
                            GetHomeOnStartup();
                            break;

                        // Get the home direction
                        case ConsoleKey.L:
                            GetHomeDirectionIndex();
                            break;

                        // Get the pre home offset
                        case ConsoleKey.M:
                            GetPreHomeOffset();
                            break;

                        // Get the home offset
                        case ConsoleKey.N:
                            GetHomeOffset();
                            break;

                        // Get the speed divisor
                        case ConsoleKey.O:
                            GetHomeSpeedDivisorIndex();
                            break;

                        // Get the homing mode
                        case ConsoleKey.P:
                            GetHomingModeIndex();
                            break;

                        // Home
                        case ConsoleKey.R:
                            // Setting Home starts the homing run with the K to P settings already
                            // on the device; this key does not wait for the run to finish.
                            MyMD3.Home = true;
                            break;

                        // Quit
                        case ConsoleKey.Q:
                            // Returns straight from the loop, so this pass skips the menu redraw.
                            return;

                        // Write EEPROM
                        case ConsoleKey.S:
                            WriteEEPROM();
                            break;

                        // Stop Motion
                        case ConsoleKey.T:
                            MyMD3.DecelerateAndStop = true;
                            break;

                        // Enable driver
                        case ConsoleKey.U:
                            // Reads the current state and writes its inverse, so each U press
                            // toggles the driver.
                            MyMD3.DriverEnabled = !MyMD3.DriverEnabled;
                            break;

                        // Jog
                        case ConsoleKey.V:
                            // Starts a run at the current Speed with no step target; T, or the S
                            // key during an arrow move, stops it.
                            MyMD3.WriteRegister(MD3.Register.Command, COMMAND_MOVE_WITH_SPEED);
                            break;

                        // JOG RIGHT
                        case ConsoleKey.RightArrow:
                            // Math.Abs forces a positive count whatever sign the last move left
                            // behind, so 1000 or -1000 both move right by 1000.
                            MyMD3.StepsToMove = Math.Abs(MyMD3.StepsToMove);
                            MyMD3.WriteRegister(MD3.Register.Command, COMMAND_BACKGROUND_UNTIL_STEPS);
                            loopProcess = WaitUntilDoneMoving();
                            break;

                        // JOG LEFT
                        case ConsoleKey.LeftArrow:
                            // The negated Math.Abs always gives a negative count for a left move,
                            // even when StepsToMove is already negative.
                            MyMD3.StepsToMove = -Math.Abs(MyMD3.StepsToMove);
                            MyMD3.WriteRegister(MD3.Register.Command, COMMAND_BACKGROUND_UNTIL_STEPS);
                            loopProcess = WaitUntilDoneMoving();
                            break;

                        // Increase Jog speed
                        case ConsoleKey.UpArrow:
                            // If the sum lands on 0, a second step is added so the speed skips
                            // zero: -100 becomes 0 and then 100.
                            MyMD3.Speed += JOG_SPEED_CHANGE;
                            if (MyMD3.Speed == 0)
                                MyMD3.Speed += JOG_SPEED_CHANGE;
                            MyMD3.WriteRegister(MD3.Register.Command, COMMAND_MOVE_WITH_SPEED);
                            break;

                        // Decrease Jog Speed
                        case ConsoleKey.DownArrow:
                            // Mirrors the Up arrow: 100 becomes 0 and then -100, so the speed
                            // never stays at zero.
                            MyMD3.Speed -= JOG_SPEED_CHANGE;
                            if (MyMD3.Speed == 0)
                                MyMD3.Speed -= JOG_SPEED_CHANGE;
                            MyMD3.WriteRegister(MD3.Register.Command, COMMAND_MOVE_WITH_SPEED);
                            break;
                    }
                }

                PrintMenu();
            }
        }

        private static void CloseMD3()
        {
            MyMD3.Close();
        }

        /// <summary>
        /// Reopens from a clean state, so repeated D presses after a failure retry the whole open
        /// and register read; any exception is reported instead of ending the program.
        /// </summary>
        private static void OpenAndInitializeMD3()
        {
            PrintHeader();
            Console.WriteLine(string.Format("Connecting to MD3 with address {0} on {1} at {2} baud rate...", MyMD3.Address, MyMD3.PortName, MyMD3.BaudRate));
            try
            {
                if (MyMD3.IsOpen)
                    MyMD3.Close();
                Initialize();
            }
            catch (Exception ex)
            {
                // On failure, the port is closed when it was left open, so the menu shows Closed
                // and the next D press tries again.
                if (MyMD3 != null)
                    if (MyMD3.IsOpen)
                        MyMD3.Close();

                Console.WriteLine(string.Format("Caught exception in OpenAndInitializeMD3: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Opens the port, loads the device's registers into the MD3 object and clears device
        /// errors, then copies the last error text for item E.
        /// </summary>
        private static void Initialize()
        {
            MyMD3.Open();

            if (MyMD3.IsOpen)
            {
                // Reads registers 0..31 as two blocks of 16 so the menu values reflect the device
                // right after opening.
                MyMD3.ReadAllRegisters(0, 16, true);
                MyMD3.ReadAllRegisters(16, 16, true);

                MyMD3.ClearErrors();
            }

            // Runs even when Open failed, so the open error text reaches item E.
            mLastError = MyMD3.LastErrorString;
        }

        /// <summary>
        /// Lets the user choose among existing COM ports with the arrow keys and returns the chosen
        /// name; a changed port closes the open connection first.
        /// </summary>
        private static string GetComPort()
        {
            PrintHeader();

            List<string> availableComPorts = new List<string>();
            StringBuilder sb = new StringBuilder(1024);

            // Build a list of available ports
            int j;
            // Probes COM1 to COM255 one name at a time; only names QueryDosDevice resolves are
            // listed, so the list can be empty.
            for (j = 1; j <= 255; j++)
            {
                string ComName = "COM" + Convert.ToString(j);
                sb.Clear();
                // The buffer is cleared and reused for each name; only the return value matters
                // here, not the target path it receives.
                if (QueryDosDevice(ComName, sb, sb.Capacity) != 0) availableComPorts.Add(ComName);
            }

            // With no ports found, the current name is returned unchanged. Otherwise the cursor
            // starts on the current port, matched ignoring case, or on the first entry when
            // FindIndex returns -1 and Math.Max lifts it to 0.
            if (availableComPorts.Count == 0) return MyMD3.PortName;

            // Find the index of the current port
            int theIndex = Math.Max(0, availableComPorts.FindIndex(port => string.Equals(port, MyMD3.PortName, StringComparison.OrdinalIgnoreCase)));

            // Display the list
            string thePort = null;
            while (thePort is null) // Until a port has been selected
            {
                // The carriage return moves the cursor back to the line start, so each key redraws
                // the port list in place.
                Console.Write("\rPort: ");
                for (int i = 0, loopTo = availableComPorts.Count - 1; i <= loopTo; i++)
                {
                    if (i > 0)
                        Console.Write("   "); // Space out the ports

                    if (i == theIndex)
                    {
                        // Currently selected port, so highlight it
                        var fg = Console.ForegroundColor;
                        var bg = Console.BackgroundColor;
                        Console.ForegroundColor = ConsoleColor.White;
                        Console.BackgroundColor = ConsoleColor.DarkCyan;
                        Console.Write(string.Format("[{0}]", availableComPorts[i]));
                        Console.ForegroundColor = fg;
                        Console.BackgroundColor = bg;
                    }
                    else
                    {
                        // Not the currently selected port
                        Console.Write(availableComPorts[i]);
                    }
                }

                // Options: enter to take the current selection, escape to keep the old selection, left/right/home/end to move between ports
                Console.Write(string.Format("   ({0}/{1} Left/Right, Enter, Esc to Exit)   ", theIndex + 1, availableComPorts.Count));

                // Evaluate input
                switch (Console.ReadKey(true).Key)
                {
                    // Enter takes the highlighted port; setting thePort to a non-null value ends
                    // the selection loop.
                    case ConsoleKey.Enter:
                        thePort = availableComPorts[theIndex];
                        Console.WriteLine();
                        break;
                    // Escape returns the current name, so the comparison below sees no change and
                    // leaves the port open.
                    case ConsoleKey.Escape:
                        thePort = MyMD3.PortName;
                        Console.WriteLine();
                        break;
                    // The index wraps: Left on the first port moves to the last, and Right on the
                    // last moves back to the first.
                    case ConsoleKey.LeftArrow:
                        theIndex = theIndex == 0 ? availableComPorts.Count - 1 : theIndex - 1;
                        break;
                    case ConsoleKey.RightArrow:
                        theIndex = theIndex + 1 == availableComPorts.Count ? 0 : theIndex + 1;
                        break;
                    case ConsoleKey.Home:
                        theIndex = 0;
                        break;
                    case ConsoleKey.End:
                        theIndex = availableComPorts.Count - 1;
                        break;
                        // Ignore anything else
                }
            }

            // If a port was selected, update the property
            if (thePort != MyMD3.PortName)
            {
                // The port is closed before the name changes, so the next D press opens the new
                // port.
                if (MyMD3.IsOpen)
                    MyMD3.Close();
                MyMD3.PortName = thePort;
            }

            // Return the port
            return thePort;
        }

        /// <summary>
        /// Reads a baud rate from the fixed list; any number outside the list, or text that does
        /// not parse, becomes 9600.
        /// </summary>
        private static int GetBaudRate()
        {
            PrintHeader();
            Console.WriteLine("Available Baud Rates:");
            Console.WriteLine("4800");
            Console.WriteLine("9600 (Default)");
            Console.WriteLine("19200");
            Console.WriteLine("38400");
            Console.WriteLine("57600");
            Console.WriteLine("115200");
            Console.WriteLine("230400");
            Console.WriteLine("460800");
            Console.WriteLine("");

            Console.Write("Enter the Baud Rate or press Enter to use the default: ");
            string response = Console.ReadLine().ToUpper();

            int baudRate;
            int[] allowedBaudRates = { 4800, 9600, 19200, 38400, 57600, 115200, 230400, 460800 };
            if (int.TryParse(response, out baudRate))
            {
                // Only the eight rates in allowedBaudRates are kept; for example, 14400 becomes
                // 9600.
                if (!allowedBaudRates.Contains(baudRate))
                    baudRate = 9600;
            }
            else
            {
                // Unparsable input, including an empty line, is echoed as 9600 so the user sees
                // the value that was taken.
                baudRate = 9600;
                Console.WriteLine(string.Format("{0}", baudRate));
            }

            // A changed rate closes the port before it is set, so D must be pressed to reconnect
            // at the new speed.
            if (MyMD3.BaudRate != baudRate)
            {
                MyMD3.Close();
                MyMD3.BaudRate = baudRate;
            }

            return baudRate;
        }

        /// <summary>
        /// Reads the device address and stores it even while the port is closed; RunProcessLoop
        /// then reinitializes an open port.
        /// </summary>
        private static byte GetAddress()
        {
            PrintHeader();
            Console.Write("Enter an address between 1 and 247 or press Enter to use address 1: ");
            string response = Console.ReadLine().ToUpper();

            int intReturn = 0;
            // byte.TryParse accepts only 0..255, so "300" fails and falls through to the default
            // branch.
            if (byte.TryParse(response, out byte address))
            {
                intReturn = address;
                // A parsed 0 or any value from 248 to 255 becomes 1.
                if (intReturn < 1 | intReturn > 247)
                    intReturn = 1;
            }
            else
            {
                // Input is uppercased, so q or Q gives 0 and any other unparsable text gives 1.
                intReturn = ((response == "Q") ? 0 : 1);
                Console.WriteLine(string.Format("{0}", intReturn));
            }

            MyMD3.Address = (byte)intReturn;

            return (byte)intReturn;
        }

        /// <summary>
        /// Reads the speed; values outside 1..40000 and unparsable text both become 10000.
        /// </summary>
        private static int GetSpeed()
        {
            PrintHeader();
            Console.Write("Enter a speed between are 1 to 40000 or press Enter to set the speed to 10000: ");
            string response = Console.ReadLine().ToUpper();

            int intReturn = 0;
            if (int.TryParse(response, out intReturn))
            {
                if (intReturn < 1 | intReturn > 40000)
                    intReturn = 10000;
            }
            else
            {
                intReturn = 10000;
                Console.WriteLine(string.Format("{0}", intReturn));
            }

            // The value is sent only while the port is open, but it is returned either way.
            if (MyMD3.IsOpen)
                MyMD3.Speed = intReturn;
            return intReturn;
        }

        /// <summary>
        /// Reads the acceleration; parsing caps it at int.MaxValue, and zero, negative or
        /// unparsable input becomes 50000.
        /// </summary>
        private static int GetAcceleration()
        {
            PrintHeader();
            Console.Write("Enter the acceleration between 1 to 2147483647 or press Enter to set acceleration to 50000: ");
            string response = Console.ReadLine().ToUpper();

            int intReturn = 0;
            if (int.TryParse(response, out intReturn))
            {
                if (intReturn < 1)
                    intReturn = 50000;
            }
            else
            {
                intReturn = 50000;
                Console.WriteLine(string.Format("{0}", intReturn));
            }

            // intReturn is at least 1 here, so the cast to uint keeps its value.
            if (MyMD3.IsOpen)
                MyMD3.AccelerationDeceleration = (uint)intReturn;
            return intReturn;
        }

        /// <summary>
        /// Reads a step count; zero, negative or unparsable input becomes 1000. The sign is set
        /// later by the arrow keys.
        /// </summary>
        private static int GetStepsToMove()
        {
            PrintHeader();
            Console.Write("Enter the steps to move 1 to 2147483647 or press Enter to set steps to move to 1000: ");
            string response = Console.ReadLine().ToUpper();

            int intReturn = 0;
            if (int.TryParse(response, out intReturn))
            {
                if (intReturn < 1)
                    intReturn = 1000;
            }
            else
            {
                intReturn = 1000;
                Console.WriteLine(string.Format("{0}", intReturn));
            }

            if (MyMD3.IsOpen)
                MyMD3.StepsToMove = intReturn;
            return intReturn;
        }

        /// <summary>
        /// Only an exact 1 enables home on startup; any other number or text gives 0 and disables
        /// it.
        /// </summary>
        private static bool GetHomeOnStartup()
        {
            PrintHeader();
            Console.Write("Enter 1 to enable home on startup otherwise 0 to disable home on startup: ");
            string response = Console.ReadLine().ToUpper();

            int intReturn = 0;
            if (int.TryParse(response, out intReturn))
            {
                if (intReturn > 1 | intReturn < 0)
                    intReturn = 0;
            }
            else
            {
                intReturn = 0;
                Console.WriteLine(string.Format("{0}", intReturn));
            }

            // The device flag is set from the same 0 or 1 test that is returned.
            if (MyMD3.IsOpen)
                MyMD3.HomeOnStartup = intReturn == 1;

            return intReturn == 1;
        }

        /// <summary>
        /// Only 1 selects reverse; anything else gives 0, which the menu shows as Forward.
        /// </summary>
        private static int GetHomeDirectionIndex()
        {
            PrintHeader();
            Console.Write("Enter 1 to set home direction to reverse otherwise 0 to set home direction forward: ");
            string response = Console.ReadLine().ToUpper();

            int intReturn = 0;
            if (int.TryParse(response, out intReturn))
            {
                if (intReturn > 1 | intReturn < 0)
                    intReturn = 0;
            }
            else
            {
                intReturn = 0;
                Console.WriteLine(string.Format("{0}", intReturn));
            }

            if (MyMD3.IsOpen)
                MyMD3.HomingDirectionIndex = intReturn;

            return intReturn;
        }

        /// <summary>
        /// Any int is accepted, negative ones included; only unparsable text, such as an empty
        /// line, becomes 0.
        /// </summary>
        private static int GetPreHomeOffset()
        {
            PrintHeader();
            Console.Write("Enter the pre-home offset. -2147483648 to 2147483647. Defaults to 0: ");
            string response = Console.ReadLine().ToUpper();

            int intReturn = 0;
            if (!int.TryParse(response, out intReturn))
            {
                intReturn = 0;
                Console.WriteLine(string.Format("{0}", intReturn));
            }

            if (MyMD3.IsOpen)
                MyMD3.PreHomeOffset = intReturn;

            return intReturn;
        }

        /// <summary>
        /// Same rules as GetPreHomeOffset, applied to the home offset.
        /// </summary>
        private static int GetHomeOffset()
        {
            PrintHeader();
            Console.Write("Enter the home offset. -2147483648 to 2147483647. Defaults to 0: ");
            string response = Console.ReadLine().ToUpper();

            int intReturn = 0;
            if (!int.TryParse(response, out intReturn))
            {
                intReturn = 0;
                Console.WriteLine(string.Format("{0}", intReturn));
            }

            if (MyMD3.IsOpen)
                MyMD3.HomeOffset = intReturn;
            return intReturn;
        }

        /// <summary>
        /// Reads a divisor exponent from 0 to 7; the menu shows the divisor as 2 raised to this
        /// index, so 5 means 32.
        /// </summary>
        private static int GetHomeSpeedDivisorIndex()
        {
            PrintHeader();
            Console.WriteLine("Available home speed divisors: ");
            Console.WriteLine("0. 1");
            Console.WriteLine("1. 2");
            Console.WriteLine("2. 4");
            Console.WriteLine("3. 8");
            Console.WriteLine("4. 16");
            Console.WriteLine("5. 32");
            Console.WriteLine("6. 64");
            Console.WriteLine("7. 128");
            Console.WriteLine("");

            Console.Write("Enter home speed divisor index: ");
            string response = Console.ReadLine().ToUpper();

            int intReturn = 0;
            // Text that does not parse, or a number outside 0..7, becomes 0.
            if (!int.TryParse(response, out intReturn) | intReturn < 0 | intReturn > 7)
            {
                intReturn = 0;
                Console.WriteLine(string.Format("{0}", intReturn));
            }

            if (MyMD3.IsOpen)
                MyMD3.HomingSpeedDivisorIndex = intReturn;

            return intReturn;
        }

        /// <summary>
        /// Reads a homing detection mode index; unparsable text becomes 0, and a parsed number is
        /// passed on unchanged.
        /// </summary>
        private static int GetHomingModeIndex()
        {
            PrintHeader();
            Console.WriteLine("Available homing detection modes: ");
            Console.WriteLine("0. J2.2 Home Sensor Input (Stops Immediately)");
            Console.WriteLine("1. J2.2 Home Sensor Input (Decelerates And Stop)");
            Console.WriteLine("2. J2.9 Encoder Index Pulse High (Stops Immediately)");
            Console.WriteLine("3. J2.9 Encoder Index Pulse High (Decelerates And Stop)");
            Console.WriteLine("");

            Console.Write("Enter a homing detection mode index: ");
            string response = Console.ReadLine().ToUpper();

            int intReturn = 0;
            if (!int.TryParse(response, out intReturn))
            {
                intReturn = 0;
                Console.WriteLine(string.Format("{0}", intReturn));
            }

            if (MyMD3.IsOpen)
                MyMD3.HomingModeIndex = intReturn;
            return intReturn;
        }

        /// <summary>
        /// Reads a microstepping index from 0 to 8; numbers above 8 become 8, and unparsable input
        /// becomes 2, the 1/4-step default.
        /// </summary>
        private static int GetMicroSteppingIndex()
        {
            PrintHeader();
            Console.WriteLine("Available Microstepping Options:");
            Console.WriteLine("0 - Full step");
            Console.WriteLine("1 - half step");
            Console.WriteLine("2 - 1/4 step (default)");
            Console.WriteLine("3 - 1/8 step");
            Console.WriteLine("4 - 1/16 step");
            Console.WriteLine("5 - 1/32 step");
            Console.WriteLine("6 - 1/64 step");
            Console.WriteLine("7 - 1/128 step");
            Console.WriteLine("8 - 1/256 step");

            string response = Console.ReadLine().ToUpper();

            int intReturn = 0;
            if (int.TryParse(response, out intReturn))
            {
                if (intReturn > 8)
                    intReturn = 8;
            }
            else
            {
                intReturn = 2;
                Console.WriteLine(string.Format("{0}", intReturn));
            }

            if (MyMD3.IsOpen)
                MyMD3.MicroSteppingIndex = intReturn;

            return intReturn;
        }

        /// <summary>
        /// Maps indexes 0..8 to their step fractions; any other index keeps the initial "Full step"
        /// text.
        /// </summary>
        private static string GetMicrosteppingIndexToString(int microSteppingIndex)
        {
            var returnValue = "Full step";
            switch (microSteppingIndex)
            {
                case 0:
                    {
                        returnValue = "Full Step";
                        break;
                    }

                case 1:
                    {
                        returnValue = "half step";
                        break;
                    }

                case 2:
                    {
                        returnValue = "1/4 step";
                        break;
                    }

                case 3:
                    {
                        returnValue = "1/8 step";
                        break;
                    }

                case 4:
                    {
                        returnValue = "1/16 step";
                        break;
                    }

                case 5:
                    {
                        returnValue = "1/32 step";
                        break;
                    }

                case 6:
                    {
                        returnValue = "1/64 step";
                        break;
                    }

                case 7:
                    {
                        returnValue = "1/128 step";
                        break;
                    }

                case 8:
                    {
                        returnValue = "1/256 step";
                        break;
                    }
            }

            return returnValue;
        }

        /// <summary>
        /// Reads a phase current in amps, caps it at 7 and defaults unparsable input to 1, then
        /// converts it to the device index.
        /// </summary>
        private static int GetPhaseCurrentIndex()
        {
            PrintHeader();
            Console.WriteLine("Standard Current Version. Refer to MD3 User Guide for low current version.");
            Console.WriteLine("Enter a Phase Current value between .5 and 7 Amps (default is 1): ");

            string response = Console.ReadLine().ToUpper();
            float amps;
            if (float.TryParse(response, out amps))
            {
                if (amps > 7f)
                    amps = 7f;
            }
            else
            {
                amps = 1f;
                Console.WriteLine(string.Format("{0}", amps));
            }

            // amps is passed by ref and rounded inside the conversion, but only the returned index
            // is used.
            var intReturn = AmpsToPhaseCurrentIndex(ref amps);
            if (MyMD3.IsOpen)
                MyMD3.MotorPhaseCurrentIndex = intReturn;
            return intReturn;
        }

        /// <summary>
        /// Converts amps to the device's phase current index, two scales meeting at index 20: 0.1 A
        /// steps for indexes 5..20 and 0.5 A steps for 21..30. Any value outside both ranges gives
        /// 0.
        /// </summary>
        private static int AmpsToPhaseCurrentIndex(ref float amps)
        {
            var phaseCurrentParameter = 0;
            if (amps > 0.0f)
            {
                if (amps >= 0.5f && amps <= 2.0f)
                {
                    // Rounds to one decimal, then divides by 0.1. For example, 1.24 becomes 1.2
                    // and then index 12; Math.Round absorbs float error such as 1.2f / 0.1 giving
                    // 11.999.
                    amps = (float)Math.Round(amps, 1);
                    phaseCurrentParameter = (int)Math.Round(amps / 0.1d);
                }
                else if (amps >= 2.1f && amps <= 7)
                {
                    // Rounds to the nearest half amp, then adds 16 to the half-amp count. For
                    // example, 3.3 doubles to 6.6, rounds to 7, becomes 3.5 A, and 3.5 / 0.5 + 16
                    // gives 23; 7 A gives 30.
                    amps = (float)(Math.Round(amps * 2.0d, MidpointRounding.AwayFromZero) / 2.0d);
                    phaseCurrentParameter = (int)Math.Round(amps / 0.5d + 16.0d);
                }
                else
                    phaseCurrentParameter = 0;
            }
            return phaseCurrentParameter;
        }

        /// <summary>
        /// Reverses AmpsToPhaseCurrentIndex: 12 gives 1.2 A, and 23 gives (23 - 16) * 0.5 = 3.5 A.
        /// Indexes outside 5..30 give 0.
        /// </summary>
        private static float GetPhaseCurrentParameterToAmps(int phaseCurrentParameter)
        {
            if (phaseCurrentParameter >= 5 && phaseCurrentParameter <= 20)
            {
                return (float)(phaseCurrentParameter * 0.1d);
            }
            else if (phaseCurrentParameter >= 21 && phaseCurrentParameter <= 30)
            {
                return (float)((phaseCurrentParameter - 16) * 0.5d);
            }
            else
            {
                return 0.0f;
            }
        }

        /// <summary>
        /// Gives display text for detection modes 0..3; any other value shows as mode 0's text.
        /// </summary>
        private static string GetHomingDetectionModeIndexToString(int detectionMode)
        {
            switch (detectionMode)
            {
                case 0:
                    return "J2.2 Home Sensor Input (Stops Immediately)";
                case 1:
                    return "J2.2 Home Sensor Input (Decelerates And Stop)";
                case 2:
                    return "Encoder Index Pulse High (Stops Immediately)";
                case 3:
                    return "Encoder Index Pulse High (Decelerates And Stop)";
                default:
                    return "J2.2 Home Sensor Input (Stops Immediately)";
            }
        }

        /// <summary>
        /// Saves the device's current settings to its EEPROM, then pauses for one second before the
        /// menu redraws.
        /// </summary>
        private static void WriteEEPROM()
        {
            // The extended timeout covers only the save write and is switched off right after, so
            // later register traffic uses the normal timeout.
            MyMD3.ExtendedTimeout = true;
            MyMD3.WriteRegister(MD3.Register.SaveParameters, COMMAND_SAVE_USER_PARAMETERS_TO_EEPROM);
            MyMD3.ExtendedTimeout = false;
            Console.WriteLine();
            Console.WriteLine("Wrote device settings to EEPROM.");
            Console.WriteLine("Waiting for write to complete.");
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Blocks after an arrow-key move until the device is idle. It returns false only when Q is
        /// pressed, which ends RunProcessLoop; otherwise it returns true.
        /// </summary>
        private static bool WaitUntilDoneMoving()
        {
            PrintMenu();
            bool loopProcess = true;

            while (true)
            {
                // KeyAvailable keeps the key check non-blocking, so the loop keeps polling the
                // device between keypresses.
                if (Console.KeyAvailable)
                {
                    ConsoleKeyInfo key;
                    key = Console.ReadKey();
                    // Q leaves the loop at once without waiting for idle; Main then stops and
                    // closes the device.
                    if (key.Key == ConsoleKey.Q)
                    {
                        loopProcess = false;
                        break;
                    }
                    else if (key.Key == ConsoleKey.S)
                    {
                        // S requests a decelerating stop here rather than an EEPROM save, and the
                        // loop keeps polling until the device reports idle.
                        MyMD3.DecelerateAndStop = true;
                        loopProcess = true;
                    }
                }
                // Rereads the Command register on each pass so that IsIdle reflects the device's
                // current state before it is tested.
                MyMD3.ReadRegister(MD3.Register.Command);
                if (MyMD3.IsIdle)
                {
                    break;
                }
            }
            return loopProcess;
        }
    }
}
