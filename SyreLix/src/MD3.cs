using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace SyreLix
{
    /// <summary>
    /// An MD3 stepper driver on an RS-485 bus, reached with Modbus RTU through a SerialPortGuard.
    /// Every MD3 register holds 32 bits in two holding registers, high word first. The properties
    /// hold the values last read or written, and a setter writes the register. Address 0 is the
    /// broadcast address: every device acts on a write and none answers.
    /// </summary>
    public class MD3 : IDevice, IParentDevice
    {
        public enum Register
        {
            Command = 0x00,
            StepsToMove = 0x01,
            Speed = 0x02,
            AccelerationDeceleration = 0x03,
            MotorPhaseCurrent = 0x04,
            MicroStepping = 0x05,
            HomeOnStartup = 0x06,
            HomingDirection = 0x07,
            PreHomeOffset = 0x08,
            HomeOffset = 0x09,
            HomingSpeedDivisor = 0x0A,
            HomingMode = 0x0B,
            DeviceAddress = 0x0C,
            BaudRate = 0x0D,
            SerialNumber = 0x0E,
            FirmwareVersion = 0x0F,
            MovementStatus = 0x11,
            DriverEnable = 0x12,
            ErrorStatus = 0x13,
            FirmwareLength = 0x1D,
            SaveParameters = 0x1E,
            EepromControl = 0x1F,
            FirmwareData = 0x20
        }

        public enum EepromControlValues
        {
            EepromInvalidate = 1,
            RestoreFactoryDefaults = 2
        }

        private const byte BROADCAST_ADDRESS = 0;
        private const byte LAST_ADDRESS = 247;
        private const int DEFAULT_BAUD_RATE = 9600;
        private const int REGISTER_COUNT = 0x21;
        private const int EXTENDED_TIMEOUT = 1000;
        private const int FIRMWARE_BLOCK_SIZE = 64;
        private const byte READ_HOLDING_REGISTERS = 0x03;
        private const byte WRITE_MULTIPLE_REGISTERS = 0x10;
        private const byte EXCEPTION_FLAG = 0x80;
        private const int EXCEPTION_ANSWER_LENGTH = 5;
        private const uint COMMAND_MOVE = 1;
        private const uint COMMAND_HOME = 3;
        private const uint COMMAND_DECELERATE_AND_STOP = 4;
        private const uint COMMAND_STOP = 5;

        /// <summary>
        /// Baud rates by the MD3 baud-rate code, 0 to 7.
        /// </summary>
        private static readonly int[] BaudRates = { 4800, 9600, 19200, 38400, 57600, 115200, 230400, 460800 };

        private readonly uint[] mRegisters = new uint[REGISTER_COUNT];
        private readonly List<IDevice> mDevices = new List<IDevice>();
        private SerialPortGuard mSerialPort;
        private int mClientID = -1;
        private string mPortName = "COM1";
        private int mBaudRate = DEFAULT_BAUD_RATE;
        private byte mAddress = 1;
        private Register mStatusRegister = Register.Command;
        private bool mIsCommunicating;
        private string mLastErrorString = string.Empty;

        public event ErrorMessageEventHandler OnError;
        public event MessageEventHandler OnDownloadProgress;
        public event EventHandler OnClosed;

        public MD3()
        {
        }

        /// <summary>
        /// Opens portName at baudRate for the device at address.
        /// </summary>
        public MD3(byte address, string portName, int baudRate)
        {
            mAddress = address;
            mPortName = portName;
            mBaudRate = baudRate;
            Open();
        }

        /// <summary>
        /// Shares a port that another MD3 opened; the port closes when its last client leaves.
        /// </summary>
        public MD3(byte address, SerialPortGuard serialPort)
        {
            mAddress = address;
            mSerialPort = serialPort;
            mPortName = serialPort.PortName;
            mBaudRate = serialPort.BaudRate;
            Open();
        }

        #region Connection

        public string PortName
        {
            get { return mPortName; }
            set { mPortName = value; }
        }

        public int BaudRate
        {
            get { return mBaudRate; }
            set { mBaudRate = value; }
        }

        public byte Address
        {
            get { return mAddress; }
            set { mAddress = value; }
        }

        public SerialPortGuard SerialPort
        {
            get { return mSerialPort; }
        }

        public bool IsOpen
        {
            get { return mClientID != -1 && mSerialPort.IsOpen; }
        }

        /// <summary>
        /// True when the last exchange got a well-formed answer.
        /// </summary>
        public bool IsCommunicating
        {
            get { return mIsCommunicating; }
        }

        /// <summary>
        /// Waits longer for the answer, for requests that write the EEPROM.
        /// </summary>
        public bool ExtendedTimeout { get; set; }

        public string LastErrorString
        {
            get { return mLastErrorString; }
        }

        /// <summary>
        /// Connects to the port, opening it with PortName and BaudRate when no other client holds it
        /// open.
        /// </summary>
        public void Open()
        {
            if (IsOpen)
                return;
            try
            {
                if (mSerialPort == null)
                    mSerialPort = new SerialPortGuard(Byte.Parse(mPortName.Substring(3)), mBaudRate, Parity.None, StopBits.One, Handshake.None);
                if (!mSerialPort.IsOpen)
                {
                    mSerialPort.PortName = mPortName;
                    mSerialPort.BaudRate = mBaudRate;
                }
                mClientID = mSerialPort.Connect();
                if (mClientID == -1)
                    RaiseError("Unable to open " + mPortName + ": " + mSerialPort.LastError(), 0);
            }
            catch (Exception e)
            {
                RaiseError("Unable to open " + mPortName + ": " + e.Message, 0);
            }
        }

        /// <summary>
        /// Leaves the port, and closes the devices that ScanDevices found.
        /// </summary>
        public void Close()
        {
            bool wasOpen = mClientID != -1;
            if (wasOpen)
            {
                mSerialPort.Disconnect(mClientID);
                mClientID = -1;
                mIsCommunicating = false;
            }
            CloseDevices();
            if (wasOpen)
                OnClosed?.Invoke(this, EventArgs.Empty);
        }

        public int BaudRateCodeToBaudRate(int baudRateCode)
        {
            return BaudRates[baudRateCode];
        }

        #endregion

        #region Registers

        public uint ReadRegister(Register register)
        {
            uint[] values = ReadAllRegisters((byte)register, 1, true);
            return values == null ? mRegisters[(int)register] : values[0];
        }

        /// <summary>
        /// Reads count registers (1 to 16) from first in one request.
        /// </summary>
        /// <param name="store">Keep the values as the properties' values.</param>
        /// <returns>The values read, or null when the device did not answer them.</returns>
        public uint[] ReadAllRegisters(byte first, byte count, bool store)
        {
            return ReadRegisters(first, count, store, true);
        }

        private uint[] ReadRegisters(byte first, byte count, bool store, bool reportSilence)
        {
            if (mAddress == BROADCAST_ADDRESS)
                return null;
            int start = first * 2;
            byte[] answer = Exchange(new byte[] { mAddress, READ_HOLDING_REGISTERS, (byte)(start >> 8), (byte)start, 0, (byte)(count * 2) },
                3 + count * 4, reportSilence);
            if (answer == null)
                return null;

            uint[] values = new uint[count];
            for (int i = 0; i < count; i++)
            {
                int index = 3 + i * 4;
                values[i] = (uint)(answer[index] << 24 | answer[index + 1] << 16 | answer[index + 2] << 8 | answer[index + 3]);
                int register = first + i;
                if (store && register < REGISTER_COUNT)
                {
                    mRegisters[register] = values[i];
                    if (register == (int)Register.Command || register == (int)Register.MovementStatus)
                        mStatusRegister = (Register)register;
                }
            }
            return values;
        }

        /// <summary>
        /// Writes one register; at the broadcast address no answer is awaited.
        /// </summary>
        public bool WriteRegister(Register register, uint value)
        {
            int start = (int)register * 2;
            byte[] answer = Exchange(new byte[] { mAddress, WRITE_MULTIPLE_REGISTERS, (byte)(start >> 8), (byte)start, 0, 2, 4,
                (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 6, true);
            if (answer == null)
                return false;
            mRegisters[(int)register] = value;
            return true;
        }

        public void ClearErrors()
        {
            mLastErrorString = string.Empty;
            if (IsOpen)
                WriteRegister(Register.ErrorStatus, 0);
        }

        /// <summary>
        /// Reads the device's address, baud rate, serial number and firmware version; true when it
        /// answers. Silence is not reported as an error.
        /// </summary>
        public bool Ping()
        {
            return ReadRegisters((byte)Register.DeviceAddress, 4, true, false) != null;
        }

        /// <summary>
        /// Sends a request with its CRC and waits for the answer.
        /// </summary>
        /// <returns>The answer with its CRC; an empty answer at the broadcast address; null when
        /// there is no valid answer.</returns>
        private byte[] Exchange(byte[] request, int answerLength, bool reportSilence)
        {
            if (!IsOpen)
            {
                RaiseError("Port " + mPortName + " is not open.", 0);
                return null;
            }

            byte[] frame = new byte[request.Length + 2];
            request.CopyTo(frame, 0);
            ushort crc = Crc16(frame, request.Length);
            frame[request.Length] = (byte)crc;
            frame[request.Length + 1] = (byte)(crc >> 8);

            if (mAddress == BROADCAST_ADDRESS)
            {
                // No device answers; the pause lets every device act before the next request.
                mSerialPort.Write(frame, 0, frame.Length);
                Thread.Sleep(FrameTime(frame.Length));
                return new byte[0];
            }

            int expected = answerLength + 2;
            int received = expected;
            byte[] answer = new byte[expected];
            int timeout = (ExtendedTimeout ? EXTENDED_TIMEOUT : SerialPortGuard.MinimumTimeOut) + FrameTime(frame.Length + expected);
            mSerialPort.SendReceive(frame, frame.Length, ref answer, ref received, timeout);

            mIsCommunicating = false;
            if (received == 0)
            {
                if (reportSilence)
                    RaiseError(string.Format("No answer from MD3 at address {0} on {1}.", mAddress, mPortName), 0);
                return null;
            }
            // An exception answer is shorter than the answer awaited, so it ends the read early.
            bool refused = received == EXCEPTION_ANSWER_LENGTH && answer[1] == (request[1] | EXCEPTION_FLAG);
            if ((received != expected && !refused) || answer[0] != mAddress
                || Crc16(answer, received - 2) != (answer[received - 2] | answer[received - 1] << 8))
            {
                RaiseError(string.Format("Bad answer from MD3 at address {0} on {1}.", mAddress, mPortName), 0);
                return null;
            }
            mIsCommunicating = true;
            if (refused)
            {
                RaiseError(string.Format("MD3 at address {0} refused the request: {1}.", mAddress, ExceptionText(answer[2])), answer[2]);
                return null;
            }
            return answer;
        }

        private static string ExceptionText(byte code)
        {
            switch (code)
            {
                case 1:
                    return "illegal function";
                case 2:
                    return "illegal data address";
                case 3:
                    return "illegal data value";
                default:
                    return "exception " + code;
            }
        }

        /// <summary>
        /// Milliseconds that the bytes take on the line: ten bits a byte.
        /// </summary>
        private int FrameTime(int bytes)
        {
            return bytes * 10000 / mSerialPort.BaudRate + 1;
        }

        /// <summary>
        /// Modbus CRC-16: polynomial 0xA001 reflected, starting at 0xFFFF.
        /// </summary>
        private static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        private void RaiseError(string message, int error)
        {
            mLastErrorString = message;
            OnError?.Invoke(new ErrorMessageEventArgs(this, message, error, Priority.User));
        }

        #endregion

        #region Settings and commands

        private int Value(Register register)
        {
            return (int)mRegisters[(int)register];
        }

        public int StepsToMove
        {
            get { return Value(Register.StepsToMove); }
            set { WriteRegister(Register.StepsToMove, (uint)value); }
        }

        public int Speed
        {
            get { return Value(Register.Speed); }
            set { WriteRegister(Register.Speed, (uint)value); }
        }

        public uint AccelerationDeceleration
        {
            get { return mRegisters[(int)Register.AccelerationDeceleration]; }
            set { WriteRegister(Register.AccelerationDeceleration, value); }
        }

        public int MotorPhaseCurrentIndex
        {
            get { return Value(Register.MotorPhaseCurrent); }
            set { WriteRegister(Register.MotorPhaseCurrent, (uint)value); }
        }

        public int MicroSteppingIndex
        {
            get { return Value(Register.MicroStepping); }
            set { WriteRegister(Register.MicroStepping, (uint)value); }
        }

        public bool HomeOnStartup
        {
            get { return Value(Register.HomeOnStartup) != 0; }
            set { WriteRegister(Register.HomeOnStartup, value ? 1u : 0u); }
        }

        public int HomingDirectionIndex
        {
            get { return Value(Register.HomingDirection); }
            set { WriteRegister(Register.HomingDirection, (uint)value); }
        }

        public int PreHomeOffset
        {
            get { return Value(Register.PreHomeOffset); }
            set { WriteRegister(Register.PreHomeOffset, (uint)value); }
        }

        public int HomeOffset
        {
            get { return Value(Register.HomeOffset); }
            set { WriteRegister(Register.HomeOffset, (uint)value); }
        }

        public int HomingSpeedDivisorIndex
        {
            get { return Value(Register.HomingSpeedDivisor); }
            set { WriteRegister(Register.HomingSpeedDivisor, (uint)value); }
        }

        public int HomingModeIndex
        {
            get { return Value(Register.HomingMode); }
            set { WriteRegister(Register.HomingMode, (uint)value); }
        }

        public bool DriverEnabled
        {
            get { return Value(Register.DriverEnable) != 0; }
            set { WriteRegister(Register.DriverEnable, value ? 1u : 0u); }
        }

        /// <summary>
        /// True when the Command or MovementStatus register, whichever was read last, reads 0.
        /// </summary>
        public bool IsIdle
        {
            get { return mRegisters[(int)mStatusRegister] == 0; }
        }

        public bool Move
        {
            set { if (value) WriteRegister(Register.Command, COMMAND_MOVE); }
        }

        public bool Home
        {
            set { if (value) WriteRegister(Register.Command, COMMAND_HOME); }
        }

        public bool DecelerateAndStop
        {
            set { if (value) WriteRegister(Register.Command, COMMAND_DECELERATE_AND_STOP); }
        }

        public bool Stop
        {
            set { if (value) WriteRegister(Register.Command, COMMAND_STOP); }
        }

        /// <summary>
        /// Writes FirmwareLength, then the file in FirmwareData blocks, raising OnDownloadProgress
        /// with each new whole percentage, "100" last. The family is not needed by the MD3.
        /// </summary>
        public bool DownloadFirmwareFile(string fileName, string family)
        {
            byte[] firmware;
            try
            {
                firmware = File.ReadAllBytes(fileName);
            }
            catch (Exception e)
            {
                RaiseError("Unable to read firmware file: " + e.Message, 0);
                return false;
            }
            if (!WriteRegister(Register.FirmwareLength, (uint)firmware.Length))
                return false;

            int start = (int)Register.FirmwareData * 2;
            int lastPercent = 0;
            for (int offset = 0; offset < firmware.Length; offset += FIRMWARE_BLOCK_SIZE)
            {
                int length = Math.Min(FIRMWARE_BLOCK_SIZE, firmware.Length - offset);
                int words = (length + 1) / 2;
                byte[] request = new byte[7 + words * 2];
                request[0] = mAddress;
                request[1] = WRITE_MULTIPLE_REGISTERS;
                request[2] = (byte)(start >> 8);
                request[3] = (byte)start;
                request[5] = (byte)words;
                request[6] = (byte)(words * 2);
                Array.Copy(firmware, offset, request, 7, length);
                if (Exchange(request, 6, true) == null)
                    return false;

                int percent = (offset + length) * 100 / firmware.Length;
                if (percent != lastPercent)
                {
                    lastPercent = percent;
                    OnDownloadProgress?.Invoke(new MessageEventArgs(percent.ToString()));
                }
            }
            return true;
        }

        #endregion

        #region Scanning

        public ScanSettings ScanSettings { get; set; } = new ScanSettings();

        public List<IDevice> Devices
        {
            get { return mDevices; }
        }

        public int DeviceCount
        {
            get { return mDevices.Count; }
        }

        public bool ManagesChildren
        {
            get { return true; }
        }

        /// <summary>
        /// Pings AddressStart to AddressEnd when ScanAddressRange is set, else 1 to 247, keeping an
        /// MD3 on this port for each that answers, up to LimitDeviceCount when that is above 0.
        /// </summary>
        /// <returns>The number of devices found.</returns>
        public int ScanDevices()
        {
            CloseDevices();
            if (!IsOpen)
                return 0;

            int first = ScanSettings.ScanAddressRange ? ScanSettings.AddressStart : 1;
            int last = ScanSettings.ScanAddressRange ? ScanSettings.AddressEnd : LAST_ADDRESS;
            for (int address = first; address <= last; address++)
            {
                if (ScanSettings.CancellationToken.IsCancellationRequested
                    || (ScanSettings.LimitDeviceCount > 0 && mDevices.Count >= ScanSettings.LimitDeviceCount))
                    break;
                MD3 device = new MD3((byte)address, mSerialPort);
                if (device.Ping())
                    mDevices.Add(device);
                else
                    device.Close();
            }
            return mDevices.Count;
        }

        private void CloseDevices()
        {
            foreach (IDevice device in mDevices.ToArray())
            {
                device.Close();
            }
            mDevices.Clear();
        }

        public string Product
        {
            get { return "MD3"; }
        }

        public string Connection
        {
            get { return mPortName; }
        }

        public string SerialNumber
        {
            get { return mRegisters[(int)Register.SerialNumber].ToString(); }
        }

        /// <summary>
        /// Scans the connection at 9600 baud, or at every baud rate when ScanBaudRateOptions is set,
        /// with a broadcast-address MD3; returns the first that finds devices, or null.
        /// </summary>
        public IDevice USDInternalCreateInstance(string connection, ScanSettings settings)
        {
            for (int code = 0; code < BaudRates.Length; code++)
            {
                if (settings.CancellationToken.IsCancellationRequested)
                    break;
                if (!settings.ScanBaudRateOptions && BaudRates[code] != DEFAULT_BAUD_RATE)
                    continue;
                MD3 master = new MD3(BROADCAST_ADDRESS, connection, BaudRates[code]) { ScanSettings = settings };
                if (!master.IsOpen)
                {
                    RaiseError(master.LastErrorString, 0);
                    break;
                }
                if (master.ScanDevices() > 0)
                    return master;
                master.Close();
            }
            return null;
        }

        #endregion
    }
}
