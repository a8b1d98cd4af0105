using System;
using SyreLix;

namespace SyreLixExample
{
    /// <summary>
    /// Shows a caller of the library how to find devices with DeviceManager and how to check for
    /// updates.
    /// </summary>
    class Program
    {
        private const int LAST_ADDRESS_TO_SCAN = 16;

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: SyreLixExample <update list> <port> [<port> ...]");
                return 1;
            }
            string[] ports = new string[args.Length - 1];
            Array.Copy(args, 1, ports, 0, ports.Length);

            ScanForDevices(ports);
            CheckForUpdates(args[0]);
            return 0;
        }

        /// <summary>
        /// Scans the ports at 9600 baud for every device type found in the USD*.dll files beside
        /// this program, prints what it finds, then shuts the manager down.
        /// </summary>
        private static void ScanForDevices(string[] ports)
        {
            var deviceManager = new DeviceManager();
            deviceManager.OnStatusUpdate += args => Console.WriteLine("Status: " + args.Message);
            deviceManager.OnConnectionChanged += args => Console.WriteLine("{0} {1} on {2}; {3} device(s) on the bus.",
                args.Device.Product, args.IsConnected ? "connected" : "disconnected", args.DeviceInfo, args.NumberOfDevicesOnBus);

            // MD3 addresses run from 1 to 247; this example scans only the first ones, which is quicker.
            foreach (IDevice deviceType in deviceManager.GetDeviceTypes())
            {
                deviceType.ScanSettings.AddressEnd = LAST_ADDRESS_TO_SCAN;
                deviceType.ScanSettings.ScanAddressRange = true;
            }
            deviceManager.ScanForDevices(ports, null, true);

            Console.WriteLine("Found {0} device(s):", deviceManager.Count);
            MD3 md3;
            for (int index = 0; (md3 = (MD3)deviceManager.GetDeviceOfType(index, typeof(MD3))) != null; index++)
            {
                Console.WriteLine("  MD3 at address {0} on {1}, serial number {2}.", md3.Address, md3.Connection, md3.SerialNumber);
            }
            deviceManager.Shutdown();
        }

        private static void CheckForUpdates(string listFile)
        {
            Version newVersion;
            string downloadUrl;
            if (new ExampleUpdates(listFile).CheckForUpdates(typeof(ExampleUpdates), out newVersion, out downloadUrl))
                Console.WriteLine("Version {0} is available at {1}.", newVersion, downloadUrl);
            else
                Console.WriteLine("No newer version is listed in {0}.", listFile);
        }
    }
}
