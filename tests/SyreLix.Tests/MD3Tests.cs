/*
 * Tests the MD3 class against a DeviceStandIn that answers at addresses 1, 2 and 3 on COM21. Extra
 * DeviceStandIns on other ports cover the baud rate cases. Instances are opened at 9600 through
 * Open, or on another instance's SerialPort, and are recorded in mOpened. Dispose then closes them
 * all before the DeviceStandIn goes away. Each behaviour is checked by what a later read or event
 * shows: register reads and writes, device errors, moves, homing, scanning, shared ports, firmware
 * download and baud rate changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace SyreLix.Tests
{
    /// <summary>
    /// The MD3 class through the device stand-in: three devices at addresses 1, 2 and 3.
    /// </summary>
    public class MD3Tests : IDisposable
    {
        private const string PORT = "COM21";
        private readonly DeviceStandIn mDevices = new DeviceStandIn(PORT, "1 2 3");
        /// <summary>
        /// Every MD3 a test creates is kept here, so none is left holding the port.
        /// </summary>
        private readonly List<MD3> mOpened = new List<MD3>();

        public void Dispose()
        {
            mOpened.ForEach(md3 => md3.Close());
            mDevices.Dispose();
        }

        private MD3 Open(byte address)
        {
            var md3 = new MD3(address, PORT, 9600);
            mOpened.Add(md3);
            return md3;
        }

        [Fact]
        public void OpensAndReadsAllRegisters()
        {
            MD3 md3 = Open(2);
            Assert.True(md3.IsOpen);

            // Two reads of 16 cover registers 0 to 31.
            uint[] first = md3.ReadAllRegisters(0, 16, true);
            uint[] second = md3.ReadAllRegisters(16, 16, true);

            Assert.Equal(16, first.Length);
            Assert.Equal(16, second.Length);
            Assert.Equal(2u, first[(int)MD3.Register.DeviceAddress]);
            Assert.Equal(10000, md3.Speed);
            Assert.Equal(50000u, md3.AccelerationDeceleration);
            Assert.True(md3.DriverEnabled);
            Assert.True(md3.IsCommunicating);
        }

        [Fact]
        public void WritesASettingThatReadsBack()
        {
            MD3 md3 = Open(1);
            md3.Speed = -12345;
            md3.HomeOnStartup = true;

            // A new instance sharing the port has no cached values, so what it reads comes from
            // the device. The negative speed comes back as the same 32-bit pattern, which the int
            // cast turns back into −12345.
            var other = new MD3(1, md3.SerialPort);
            mOpened.Add(other);
            Assert.Equal(-12345, (int)other.ReadRegister(MD3.Register.Speed));
            other.ReadAllRegisters(0, 16, true);
            Assert.Equal(-12345, other.Speed);
            Assert.True(other.HomeOnStartup);
        }

        [Theory]
        [InlineData(MD3.Register.Command)]
        [InlineData(MD3.Register.MovementStatus)]
        public void AMoveEndsIdle(MD3.Register statusRegister)
        {
            MD3 md3 = Open(3);
            md3.StepsToMove = -2000;
            md3.Move = true;
            // A read of either register refreshes IsIdle, and the theory checks both Command and
            // MovementStatus.
            md3.ReadRegister(statusRegister);
            Assert.False(md3.IsIdle);

            // Polls for up to 3 seconds instead of using a fixed sleep.
            DateTime limit = DateTime.Now.AddSeconds(3);
            while (!md3.IsIdle && DateTime.Now < limit)
                md3.ReadRegister(statusRegister);
            Assert.True(md3.IsIdle);
        }

        [Fact]
        public void StopEndsAJogAndDecelerateAndStopEndsItAfterTheRamp()
        {
            MD3 md3 = Open(1);
            md3.WriteRegister(MD3.Register.Command, 2);
            Thread.Sleep(300);
            md3.ReadRegister(MD3.Register.Command);
            Assert.False(md3.IsIdle);
            // Stop takes effect at once: the read right after it already finds the axis idle.
            md3.Stop = true;
            md3.ReadRegister(MD3.Register.MovementStatus);
            Assert.True(md3.IsIdle);

            md3.AccelerationDeceleration = 20000;
            md3.WriteRegister(MD3.Register.Command, 2);
            // DecelerateAndStop ramps down at the acceleration of 20000 set above. So the axis is
            // still moving right after the command and is idle 800 ms later.
            md3.DecelerateAndStop = true;
            md3.ReadRegister(MD3.Register.MovementStatus);
            Assert.False(md3.IsIdle);
            Thread.Sleep(800);
            md3.ReadRegister(MD3.Register.MovementStatus);
            Assert.True(md3.IsIdle);
        }

        [Fact]
        public void HomingLastsAMoveOfBothOffsetsAtTheHomingSpeed()
        {
            MD3 md3 = Open(2);
            md3.PreHomeOffset = -1000;
            md3.HomeOffset = 1500;
            // The homing move covers 1000 + 1500 = 2500 steps at a speed reduced by divisor index
            // 2. It is expected to be running at 500 ms and finished by 1400 ms.
            md3.HomingSpeedDivisorIndex = 2;
            md3.Home = true;
            Thread.Sleep(500);
            md3.ReadRegister(MD3.Register.Command);
            Assert.False(md3.IsIdle);
            Thread.Sleep(900);
            md3.ReadRegister(MD3.Register.Command);
            Assert.True(md3.IsIdle);
        }

        [Fact]
        public void ABroadcastWriteReachesEveryDevice()
        {
            MD3 broadcast = Open(0);
            // A write to address 0 reaches all three devices, yet a Ping at address 0 gets no
            // answer.
            broadcast.StepsToMove = 4321;

            foreach (byte address in new byte[] { 1, 2, 3 })
            {
                var md3 = new MD3(address, broadcast.SerialPort);
                mOpened.Add(md3);
                Assert.Equal(4321u, md3.ReadRegister(MD3.Register.StepsToMove));
            }
            Assert.False(broadcast.Ping());
        }

        [Fact]
        public void RefusesAnOutOfRangeValueUntilErrorsAreCleared()
        {
            MD3 md3 = Open(1);
            var errors = new List<ErrorMessageEventArgs>();
            md3.OnError += errors.Add;

            md3.MicroSteppingIndex = 9;
            md3.DriverEnabled = false;
            md3.Move = true;

            // Two of the three writes raise OnError. Both carry Priority.User and the second has
            // error 3. IsCommunicating stays true, so the refusals come from the device, not from
            // a lost link.
            Assert.Equal(2, errors.Count);
            Assert.All(errors, error => Assert.Equal(Priority.User, error.Priority));
            Assert.Equal(3, errors[1].Error);
            Assert.Contains("illegal data value", md3.LastErrorString);
            Assert.True(md3.IsCommunicating);
            Assert.Equal(1u, md3.ReadRegister(MD3.Register.ErrorStatus));
            // The refused 9 was not stored, so MicroStepping still reads 2.
            Assert.Equal(2u, md3.ReadRegister(MD3.Register.MicroStepping));

            md3.ClearErrors();
            Assert.Equal(string.Empty, md3.LastErrorString);
            Assert.Equal(0u, md3.ReadRegister(MD3.Register.ErrorStatus));
        }

        [Fact]
        public void RefusesAWriteToAReadOnlyRegister()
        {
            MD3 md3 = Open(1);
            Assert.False(md3.WriteRegister(MD3.Register.SerialNumber, 1));
            Assert.Contains("illegal data address", md3.LastErrorString);
        }

        [Fact]
        public void NoAnswerAtAnAbsentAddress()
        {
            MD3 md3 = Open(9);
            string error = null;
            md3.OnError += args => error = args.Message;

            // No device answers at address 9. So the read returns null, IsCommunicating goes
            // false, and OnError reports No answer.
            Assert.Null(md3.ReadAllRegisters(0, 16, true));
            Assert.False(md3.IsCommunicating);
            Assert.Contains("No answer", error);
            Assert.False(md3.Ping());
        }

        [Fact]
        public void ScanKeepsDevicesUpToTheLimitAndCloseClosesThem()
        {
            MD3 master = Open(0);
            master.ScanSettings.AddressStart = 1;
            master.ScanSettings.AddressEnd = 3;
            master.ScanSettings.ScanAddressRange = true;
            // Addresses 1 to 3 all answer, but LimitDeviceCount 2 stops the scan after addresses 1
            // and 2.
            master.ScanSettings.LimitDeviceCount = 2;

            Assert.Equal(2, master.ScanDevices());
            Assert.Equal(new[] { 1, 2 }, master.Devices.ConvertAll(device => (int)((MD3)device).Address));
            Assert.Equal("20002", master.Devices[1].SerialNumber);

            master.Close();
            Assert.Equal(0, master.DeviceCount);
            Assert.False(master.SerialPort.IsOpen);
        }

        [Fact]
        public void ASharedPortClosesWithItsLastClient()
        {
            MD3 first = Open(1);
            var second = new MD3(2, first.SerialPort);
            var closed = 0;
            first.OnClosed += (sender, args) => closed++;

            // Closing one client raises OnClosed once and leaves the port open for the other
            // client, which still pings. The port closes only with its last client.
            first.Close();
            Assert.Equal(1, closed);
            Assert.False(first.IsOpen);
            Assert.True(second.Ping());

            second.Close();
            Assert.False(second.SerialPort.IsOpen);
        }

        [Fact]
        public void DownloadsFirmwareWithProgressThenRestartsFromTheEeprom()
        {
            MD3 md3 = Open(2);
            md3.Speed = 2222;
            md3.ExtendedTimeout = true;
            // 2222 is saved to EEPROM under the extended timeout. The 3333 written afterwards is
            // never saved.
            md3.WriteRegister(MD3.Register.SaveParameters, 1);
            md3.ExtendedTimeout = false;
            md3.Speed = 3333;
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[301]);
            var progress = new List<string>();
            md3.OnDownloadProgress += args => progress.Add(args.Data);

            // The download is refused until EepromInvalidate is written to EepromControl.
            Assert.False(md3.DownloadFirmwareFile(file, "Encoders"));
            Assert.True(md3.WriteRegister(MD3.Register.EepromControl, (uint)MD3.EepromControlValues.EepromInvalidate));
            Assert.True(md3.DownloadFirmwareFile(file, "Encoders"));
            File.Delete(file);

            // For 301 bytes these are the whole-percent truncations of 64, 128, 192, 256 and 301
            // bytes. For example, 6400/301 = 21.3 → 21, and the rest give 42, 63, 85 and 100.
            Assert.Equal(new[] { "21", "42", "63", "85", "100" }, progress);
            // The device restarts from EEPROM, so the saved 2222 replaces the unsaved 3333.
            Assert.Equal(2222u, md3.ReadRegister(MD3.Register.Speed));
        }

        [Fact]
        public void RestoringFactoryDefaultsGoesTo9600()
        {
            using (new DeviceStandIn("COM22", "5 --baud 38400"))
            {
                var md3 = new MD3(5, "COM22", 38400);
                md3.Speed = 777;
                Assert.True(md3.WriteRegister(MD3.Register.EepromControl, (uint)MD3.EepromControlValues.RestoreFactoryDefaults));
                // Factory defaults move the device to 9600, so a ping at 38400 fails. Reopened at
                // 9600, Speed is back to 10000 and BaudRate reads 1.
                Assert.False(md3.Ping());
                md3.Close();

                md3 = new MD3(5, "COM22", 9600);
                Assert.Equal(10000u, md3.ReadRegister(MD3.Register.Speed));
                Assert.Equal(1u, md3.ReadRegister(MD3.Register.BaudRate));
                md3.Close();
            }
        }

        [Fact]
        public void TheBaudRateScanFindsADeviceAtAnotherBaudRate()
        {
            using (new DeviceStandIn("COM23", "7 --baud 19200"))
            {
                var settings = new ScanSettings { AddressStart = 7, AddressEnd = 7, ScanAddressRange = true };
                var type = new MD3();

                // Only address 7 is scanned. Without ScanBaudRateOptions no device answers at the
                // rate tried, so nothing is created.
                Assert.Null(type.USDInternalCreateInstance("COM23", settings));

                settings.ScanBaudRateOptions = true;
                // With the baud rate options scanned, the instance comes back at 19200 with the
                // device at address 7 in its list.
                var found = (MD3)type.USDInternalCreateInstance("COM23", settings);
                Assert.Equal(19200, found.BaudRate);
                Assert.Equal(7, ((MD3)found.Devices[0]).Address);
                found.Close();
            }
        }

        [Fact]
        public void AnUnopenablePortIsReported()
        {
            // No DeviceStandIn serves COM99. The constructor does not throw, but it leaves IsOpen
            // false and the reason in LastErrorString.
            var md3 = new MD3(1, "COM99", 9600);
            Assert.False(md3.IsOpen);
            Assert.StartsWith("Unable to open COM99", md3.LastErrorString);
        }
    }
}
