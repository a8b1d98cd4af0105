/*
 * Tests SerialPortGuard's static baud-rate helpers and instances bound to a named port. The baud
 * tests fix the code table and the stepping order, including wrap-around and lists the caller
 * supplies. The port tests run inside a DeviceStandIn scope. They open the port by counting
 * Connect and Disconnect calls, check both the string and the byte exchange, and check what a port
 * that never opens reports.
 */
using System;
using System.IO.Ports;
using Xunit;

namespace SyreLix.Tests
{
    public class SerialPortGuardTests
    {
        [Fact]
        public void ConvertsBaudRatesAndCodes()
        {
            Assert.Equal(SerialPortGuard.BaudRateCode.Baud57600, SerialPortGuard.GetBaudRateCode(57600));
            Assert.Equal(460800, SerialPortGuard.GetBaudRateFromCode(SerialPortGuard.BaudRateCode.Baud460800));
            // Assert.Throws matches the exact type, so an unsupported rate such as 14400 must
            // raise a plain Exception, not a subclass of it.
            Assert.Throws<Exception>(() => SerialPortGuard.GetBaudRateCode(14400));
        }

        [Fact]
        public void StepsToTheNextBaudRateAndWraps()
        {
            Assert.Equal(56000, SerialPortGuard.GetNextBaudRate(38400));
            // 460800 is the top of the built-in table, so the step wraps to its lowest rate, 1200.
            Assert.Equal(1200, SerialPortGuard.GetNextBaudRate(460800));
            // The repeated 9600 in the list is passed over, so the step lands on 19200.
            Assert.Equal(19200, SerialPortGuard.GetNextBaudRate(9600, new[] { 9600, 9600, 19200 }));
            Assert.Equal(9600, SerialPortGuard.GetNextBaudRate(19200, new[] { 9600, 19200 }));
            // With an empty list the current rate comes back unchanged.
            Assert.Equal(4800, SerialPortGuard.GetNextBaudRate(4800, new int[0]));
            // The entry "x" does not stop the step from 19200 to 38400.
            Assert.Equal(38400, SerialPortGuard.GetNextBaudRate(19200, new[] { "x", "19200", "38400" }));
        }

        [Fact]
        public void KeepsThePortOpenUntilItsLastClientDisconnects()
        {
            using (new DeviceStandIn("COM24", "1"))
            {
                var port = new SerialPortGuard("COM24", 9600);
                // The number in the port name becomes CommPort.
                Assert.Equal(24, port.CommPort);
                int first = port.Connect();
                int second = port.Connect();
                // Each Connect hands out the next client id, starting at 1.
                Assert.Equal(new[] { 1, 2 }, new[] { first, second });
                Assert.True(port.IsOpen);

                port.Disconnect(first);
                Assert.True(port.IsOpen);
                Assert.False(port.IsConnected(first));
                Assert.True(port.IsConnected(second));

                port.Disconnect(second);
                Assert.False(port.IsOpen);
                // Once the last client has gone, the ids start again from 1.
                Assert.Equal(1, port.Connect());
                port.Disconnect(1);
            }
        }

        [Fact]
        public void ReportsAPortThatDoesNotOpen()
        {
            var port = new SerialPortGuard("COM98", 9600);
            // Connect returns -1 when the port fails to open; the later SendReceive yields an
            // empty string, and the cause stays in LastError.
            Assert.Equal(-1, port.Connect());
            Assert.Equal("", port.SendReceive("?", "\r"));
            Assert.False(string.IsNullOrEmpty(port.LastError()));
        }

        [Fact]
        public void ExchangesBytesWithTheDevice()
        {
            using (new DeviceStandIn("COM25", "1"))
            {
                var port = new SerialPortGuard(25, 9600, Parity.None, StopBits.One, Handshake.None);
                port.Connect();
                // Read the DeviceAddress register (0x0C) of address 1, CRC low byte first.
                byte[] request = { 1, 3, 0, 0x18, 0, 2, 0x44, 0x0C };
                var answer = new byte[9];
                int expected = 9;

                // Nine bytes arrive within 200 ms, so the call succeeds; only the first seven are
                // compared below.
                Assert.True(port.SendReceive(request, request.Length, ref answer, ref expected, 200));
                Assert.Equal(new byte[] { 1, 3, 4, 0, 0, 0, 1 }, new ArraySegment<byte>(answer, 0, 7));

                expected = 12;
                answer = new byte[12];
                // Asking for 12 bytes within 100 ms fails, and expected is overwritten with the 9
                // bytes that did arrive.
                Assert.False(port.SendReceive(request, request.Length, ref answer, ref expected, 100));
                Assert.Equal(9, expected);
                port.Disconnect(1);
            }
        }
    }
}
