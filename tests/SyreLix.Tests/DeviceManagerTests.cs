/*
 * Runs each DeviceManager scenario in a separate mono process of this test assembly and turns that
 * process's exit code into the test result. Main looks the scenario up by name with reflection and
 * calls it on a new DeviceManagerScenarios. That object's constructor attaches the event recorders
 * and widens every device type's address scan before any scan runs. Its Dispose shuts the manager
 * down before the DeviceStandIn is disposed. A failed assertion inside a scenario comes back as
 * exception text on the process output, with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace SyreLix.Tests
{
    /// <summary>
    /// DeviceManager loads device types only from USD*.dll files beside the program, and the test
    /// host runs elsewhere, so each scenario runs in this assembly's own program, beside
    /// USDSyreLix.dll.
    /// </summary>
    public class DeviceManagerTests
    {
        [Theory]
        [InlineData(nameof(DeviceManagerScenarios.AScanOfANamedPortFindsTheMD3AndTheDevicesBehindIt))]
        [InlineData(nameof(DeviceManagerScenarios.AFilterThatMatchesNoTypeFindsNothing))]
        [InlineData(nameof(DeviceManagerScenarios.PortsWithoutADeviceAreSkipped))]
        [InlineData(nameof(DeviceManagerScenarios.ShutdownClosesAndClears))]
        [InlineData(nameof(DeviceManagerScenarios.AnOpenDeviceIsRemovedWithNoOneListening))]
        [InlineData(nameof(DeviceManagerScenarios.ASecondScanStopsTheScanStillRunning))]
        public void RunsBesideTheLibrary(string scenario)
        {
            var program = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyreLix.Tests.exe") + " " + scenario)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // The child's combined output becomes the assertion message, so a failing scenario
            // shows its exception text.
            string output = program.StandardOutput.ReadToEnd() + program.StandardError.ReadToEnd();
            program.WaitForExit();
            Assert.True(program.ExitCode == 0, output);
        }

        static int Main(string[] args)
        {
            using (var scenarios = new DeviceManagerScenarios())
            {
                try
                {
                    // Invoke wraps whatever the scenario throws in TargetInvocationException. If a
                    // name matches no public method, GetMethod returns null, and the
                    // NullReferenceException that follows is not caught here.
                    typeof(DeviceManagerScenarios).GetMethod(args[0]).Invoke(scenarios, null);
                    return 0;
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine(e.InnerException);
                    return 1;
                }
            }
        }
    }

    /// <summary>
    /// DeviceManager scanning named ports through the device stand-in.
    /// </summary>
    public class DeviceManagerScenarios : IDisposable
    {
        private const string PORT = "COM41";
        private readonly DeviceStandIn mDevices = new DeviceStandIn(PORT, "1 2");
        private readonly DeviceManager mManager = new DeviceManager();
        private readonly List<DeviceManager.DeviceConnectionEventArgs> mConnections = new List<DeviceManager.DeviceConnectionEventArgs>();
        private readonly List<string> mStatus = new List<string>();

        public DeviceManagerScenarios()
        {
            mManager.OnConnectionChanged += mConnections.Add;
            mManager.OnStatusUpdate += args => mStatus.Add(args.Message);
            foreach (IDevice deviceType in mManager.GetDeviceTypes())
            {
                // With AddressEnd 3, the scan reaches the addresses 1 and 2 that the DeviceStandIn
                // on COM41 was given.
                deviceType.ScanSettings.AddressEnd = 3;
                deviceType.ScanSettings.ScanAddressRange = true;
            }
        }

        public void Dispose()
        {
            // Shutdown comes first, so the manager closes its ports while the DeviceStandIn still
            // exists.
            mManager.Shutdown();
            mDevices.Dispose();
        }

        public void AScanOfANamedPortFindsTheMD3AndTheDevicesBehindIt()
        {
            Assert.Equal(3, mManager.ScanForDevices(new[] { PORT }, null, true));

            // There is one connection event per device found, each giving the count on the bus so
            // far: 1, 2, then 3.
            Assert.Equal(new[] { 1, 2, 3 }, mConnections.Select(args => args.NumberOfDevicesOnBus));
            Assert.All(mConnections, args => Assert.True(args.IsConnected && args.DeviceInfo == PORT));
            Assert.Equal(3, mManager.Count);
            Assert.Equal(3, mManager.GetNumberDevicesOnBus(PORT));
            var second = (MD3)mManager.GetDeviceOfType(2, typeof(MD3));
            Assert.Equal(2, second.Address);
            Assert.Equal("20002", second.SerialNumber);
            Assert.Null(mManager.GetDeviceOfType(3, typeof(MD3)));
        }

        public void AFilterThatMatchesNoTypeFindsNothing()
        {
            Assert.Equal(0, mManager.ScanForDevices(new[] { PORT }, new[] { "USB4" }, true));
            Assert.Empty(mConnections);
            // Not even the status for scanning a type appears, so the filter is applied before any
            // type is scanned. The next call shows the same manager still finds all three devices
            // with a matching filter.
            Assert.DoesNotContain(mStatus, status => status.StartsWith("Scanning device type"));

            Assert.Equal(3, mManager.ScanForDevices(new[] { PORT }, new[] { "MD3" }, true));
        }

        public void PortsWithoutADeviceAreSkipped()
        {
            Assert.Equal(0, mManager.ScanForDevices(new[] { "COM49" }, null, true));
            // No DeviceStandIn serves COM49, so the scan reports skipping that port instead of
            // throwing.
            Assert.Contains(mStatus, status => status.StartsWith("ScanForDevices Exception: Skip this port (COM49)"));

            using (new DeviceStandIn("COM42", "9"))
            {
                // The only device on COM42 sits at address 9, outside the range set in the
                // constructor. So MD3 is scanned there but nothing is found, and the scan still
                // ends with Scan complete.
                Assert.Equal(0, mManager.ScanForDevices(new[] { "COM42" }, null, true));
                Assert.Contains("Scanning device type MD3 on COM42", mStatus);
                Assert.Equal("Scan complete.", mStatus.Last());
            }
        }

        public void ShutdownClosesAndClears()
        {
            mManager.ScanForDevices(new[] { PORT }, null, true);
            // The devices are copied out first because Shutdown empties the manager's list.
            IDevice[] devices = mManager.Devices.ToArray();

            mManager.Shutdown();

            Assert.Equal(0, mManager.Count);
            Assert.All(devices, device => Assert.False(device.IsOpen));
            Assert.False(((MD3)devices[0]).SerialPort.IsOpen);
        }

        public void AnOpenDeviceIsRemovedWithNoOneListening()
        {
            mManager.ScanForDevices(new[] { PORT }, null, true);
            // Detaching the recorder leaves OnConnectionChanged with no handler while the third
            // device is removed.
            mManager.OnConnectionChanged -= mConnections.Add;

            mManager.RemoveDevice(mManager.Devices[2]);

            Assert.Equal(2, mManager.Count);
        }

        public void ASecondScanStopsTheScanStillRunning()
        {
            using (new DeviceStandIn("COM43", "1"))
            {
                int scansComplete = 0;
                var bothComplete = new ManualResetEvent(false);
                mManager.OnScanComplete += (sender, e) =>
                {
                    // Completions may arrive on different threads, so they are counted atomically,
                    // and the event is set on the second one.
                    if (Interlocked.Increment(ref scansComplete) == 2)
                        bothComplete.Set();
                };
                // The second scan starts while the first, on its own task, reports its first device.
                mManager.OnConnectionChanged += args =>
                {
                    // This handler was attached after the recorder, so the recorder has already
                    // stored the current event. A count of 1 therefore singles out the first
                    // device of the first scan. The nested scan's own events push the count higher
                    // and start no further scan.
                    if (scansComplete == 0 && mConnections.Count == 1)
                        mManager.ScanForDevices(new[] { PORT }, null, true);
                };

                // The test waits on the two OnScanComplete events below rather than on this call's
                // result.
                mManager.ScanForDevices(new[] { PORT, "COM43" }, null, true, true);

                Assert.True(bothComplete.WaitOne(30000));
                Assert.Equal(3, mManager.Count);
                // Three devices, all on COM41, mean the first scan stopped before reaching COM43
                // and no device was added twice.
                Assert.All(mManager.Devices, device => Assert.Equal(PORT, device.Connection));
            }
        }
    }
}
