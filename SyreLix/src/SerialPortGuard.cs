using System;
using System.IO.Ports;
using System.Threading;

namespace SyreLix
{
    /// <summary>
    /// Provides a wrapper around the SerialPort object
    /// centralizing serial port access to prevent multiple
    /// applications from accessing a single serial port
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class SerialPortGuard : SerialPort
    {
        public enum BaudRateCode
        {
            Baud1200,
            Baud2400,
            Baud4800,
            Baud9600,
            Baud19200,
            Baud38400,
            Baud56000,
            Baud57600,
            Baud115200,
            Baud128000,
            Baud230400,
            Baud256000,
            Baud460800
        }

        private const int DEFAULT_BAUD_RATE = 115200;
        private const int MINIMUM_WAIT_FOR_RESPONSE = 50;
        private const int MAX_RETURN_BUFFER_SIZE = 1024;
        private const int DEFAULT_TIMEOUT = 50;

        private Int32 m_iLastClientID;
        private Byte m_commPort;
        private readonly object m_thisLock = new object();
        private readonly System.Collections.Generic.List<Int32> m_Clients = new System.Collections.Generic.List<Int32>();
        private Int32 mMinimumWaitTime;
        private String mLastError;
        private Int32 bytesRemaining;
        private Int32 bufferLocation;
        private Int32 numberBytesRead;

        public const Int32 MinimumTimeOut = 50; 


        public SerialPortGuard(
            Byte commPort,
            Int32 iBaudRate,
            Parity parity,
            StopBits stopBits,
            Handshake handshake
            )
        {
            // The port number is stored first because UpdatePortName builds PortName from it.
            m_commPort = commPort;
            UpdatePortName();
            BaudRate = iBaudRate;
            Parity = parity;
            DataBits = 8;
            StopBits = stopBits;
            this.Handshake = handshake;
            ReadTimeout = 1000;
            WriteTimeout = 1000;
            mMinimumWaitTime = MINIMUM_WAIT_FOR_RESPONSE;
        }
        public SerialPortGuard(
            Byte commPort,
            Int32 iBaudRate,
            Parity parity
            ) : this(commPort, iBaudRate, parity, StopBits.One, Handshake.XOnXOff) { }
        /// <summary>
        /// The name must start with a three-character prefix followed by a number from 0 to 255, as
        /// in "COM3". Anything else throws from Byte.Parse.
        /// </summary>
        public SerialPortGuard(
            String commPort,
            Int32 iBaudRate
            ) : this(Byte.Parse(commPort.Substring(3)), iBaudRate, Parity.None, StopBits.One, Handshake.XOnXOff) { }
        public SerialPortGuard(
            Byte commPort,
            Int32 iBaudRate
            ) : this(commPort, iBaudRate, Parity.None, StopBits.One, Handshake.XOnXOff) { }

        public SerialPortGuard(
            Byte commPort
            ) : this(commPort, DEFAULT_BAUD_RATE, Parity.None, StopBits.One, Handshake.XOnXOff) { }

        private void UpdatePortName()
        {
            // The name is built as "COM" plus the number, so port 3 becomes "COM3".
            PortName = "COM" + m_commPort.ToString();
        }

        /// <summary>
        /// Opens the serial port and registers the connected client.
        /// </summary>
        /// <returns>Client ID of the connected client.</returns>
        public Int32 Connect()
        {
            // Open serial port connection/check port status
            Int32 iClientID = -1;

            // Ids are issued, the port is opened and the client is registered all under one lock,
            // so two callers can never both open the port or get the same id.
            lock (m_thisLock)
            {
                try
                {
                    // Check to see if the list of client IDs is empty, see if we are the first ID
                    if (m_Clients.Count == 0)
                    {
                        // Numbering starts again at 1 only when no clients remain, so ids are
                        // unique among the clients connected at the same time.
                        m_iLastClientID = 1;
                    }
                    else
                    {
                        m_iLastClientID++;
                    }
                    if (!IsOpen)
                    {
                        // The port is opened only by the first client, and later clients share the
                        // open port.
                        Open();
                    }
                    // If Open throws, the id is still advanced but the client is not registered,
                    // the error text goes to LastError, and -1 is returned.
                    iClientID = m_iLastClientID;
                    // Add the new client iClientID to the connected client registry
                    m_Clients.Add(m_iLastClientID);
                }
                catch (Exception iOpenError)
                {
                    // Oops! An unexpected error occurred!
                    // Set the error property to reflect the error
                    mLastError = iOpenError.Message;
                }
            }
            return iClientID;
        }

        /// <summary>
        /// Disconnects a previously connected client.
        /// </summary>
        /// <param name="iClientID">Client ID of previously connected client</param>
        public void Disconnect(Int32 iClientID)
        {
            lock (m_thisLock)
            {
                // Remove client iClientID from connected client registry
                m_Clients.Remove(iClientID);
                // If there are no more clients closed the serial port
                if (m_Clients.Count == 0 && IsOpen)
                {
                    // The port closes only when the last registered client leaves. Removing an
                    // unknown id changes nothing but can still close an open port if the list is
                    // empty.
                    Close();
                }
            }
        }

        /// <summary>
        /// Indicates whether a client is connected to the serial port.
        /// </summary>
        /// <param name="iClientID">Client ID of previously connected client</param>
        /// <returns></returns>
        public Boolean IsConnected(Int32 iClientID)
        {
            // Check the client ID registry, and return a True/False value for the passed client ID
            lock (m_thisLock)
            {
                return m_Clients.Exists(delegate (int i) { return i == iClientID; });
            }
        }

        private static Boolean MatchID(Int32 iListItem, Int32 iClient)
        {
            // Match item on return from list
            return (iListItem == iClient);
        }

        /// <summary>
        /// These hide the SerialPort writes rather than override them, so the lock applies only
        /// when the call is made through a SerialPortGuard reference.
        /// </summary>
        public new void Write(Byte[] buffer, Int32 offset, Int32 count)
        {
            lock (m_thisLock)
            {
                base.Write(buffer, offset, count);
            }
        }
        public new void WriteLine(String text)
        {
            lock (m_thisLock)
            {
                base.WriteLine(text);
            }
        }
        public new void Write(String text)
        {
            lock (m_thisLock)
            {
                base.Write(text);
            }
        }
        /// <summary>
        /// Writes the specified text to the serial port.
        /// </summary>
        /// <param name="text">The text to write to the serial port.</param>
        /// <returns></returns>
        public String Send(String text)
        {
            // A length of 0 and no terminator means the text is written and no reply is read, so
            // the result is always the empty string unless the write throws.
            return SendReceive(text, "", 0, 0);
        }
        /// <summary>
        /// Writes the specified text to the serial port, then waits for a response until one of following occurs:
        /// 1. the byte seqeunce defined by the terminator parameter shows up at the end of the stream
        /// 2. the default timeout has passed
        /// </summary>
        /// <param name="text">The text to write to the serial port.</param>
        /// <param name="terminator">The text that signifies the end of the response.</param>
        /// <returns></returns>
        public String SendReceive(String text, String terminator)
        {
            // Length -1 lets the reply run until the terminator, up to 1024 characters, with the
            // silence limit set to MINIMUM_WAIT_FOR_RESPONSE.
            return SendReceive(text, terminator, -1, MINIMUM_WAIT_FOR_RESPONSE);
        }
        /// <summary>
        /// Writes the specified text to the serial port, then waits for a response until one of following occurs:
        /// 1. the number of expected bytes is received 
        /// 2. the default timeout has passed
        /// </summary>
        /// <param name="text">The text to write to the serial port.</param>
        /// <param name="expectedLength">The number of characters to be expected on the return.</param>
        /// <returns></returns>
        public String SendReceive(String text, Int32 expectedLength)
        {
            return SendReceive(text, "", expectedLength, MINIMUM_WAIT_FOR_RESPONSE);
        }
        /// <summary>
        /// Writes the specified text to the serial port, then waits for a response until one of following occurs:
        /// 1. the number of expected bytes is received 
        /// 2. or timeoutMilliseconds has passed
        /// </summary>
        /// <param name="text">The text to write to the serial port.</param>
        /// <param name="expectedLength">The number of characters to be expected on the return.</param>
        /// <param name="timeoutMilliseconds">The length of time to wait before assuming no more response is to be expected</param>
        /// <returns></returns>
        public String SendReceive(String text, Int32 expectedLength, Int32 timeoutMilliseconds)
        {
            return SendReceive(text, "", expectedLength, timeoutMilliseconds);
        }

        /// <summary>
        /// Writes the specified buffer to the serial port, then waits for a response of the expected size
        /// until the default timeout has passed.
        /// </summary>
        /// <param name="outputBuffer">buffer of Byte values to write to serial port</param>
        /// <param name="bytesToSend">number of bytes in outputBuffer to send</param>
        /// <param name="inputBuffer">buffer to receive bytes from serial port</param>
        /// <param name="bytesExpected">number of bytes ideally to be received.</param>
        /// <returns>TRUE if correct number of bytes are received (may be used as ECC), FALSE if number of bytes receive do not match expected quantity.</returns>
        public Boolean SendReceive(Byte[] outputBuffer, Int32 bytesToSend, ref Byte[] inputBuffer, ref Int32 bytesExpected)
        {
            return SendReceive(outputBuffer, bytesToSend, ref inputBuffer, ref bytesExpected, MINIMUM_WAIT_FOR_RESPONSE);
        }

        /// <summary>
        /// Writes the specified buffer to the serial port, then waits for a response of the expected size
        /// until timeoutMS milliseconds has passed.
        /// </summary>
        /// <param name="outputBuffer">buffer of Byte values to write to serial port</param>
        /// <param name="bytesToSend">number of bytes in outputBuffer to send</param>
        /// <param name="inputBuffer">buffer to receive bytes from serial port</param>
        /// <param name="bytesExpected">number of bytes ideally to be received.</param>
        /// <param name="timeoutMS">number of milliseconds to wait for response</param>
        /// <returns>TRUE if correct number of bytes are received (may be used as ECC), FALSE if number of bytes receive do not match expected quantity.</returns>
        public Boolean SendReceive(Byte[] outputBuffer, Int32 bytesToSend, ref Byte[] inputBuffer, ref Int32 bytesExpected, Int32 timeoutMS)
        {
            Boolean success = false;
            try
            {
                // With nothing to send or a closed port, nothing is written or read and the result
                // is false, leaving inputBuffer and bytesExpected untouched.
                if ((bytesToSend > 0) && IsOpen)
                {
                    lock (m_thisLock)
                    {
                        success = true;
                        // The bytes are gathered in a local buffer first, so inputBuffer is
                        // written once at the end.
                        Byte[] buffer = new Byte[bytesExpected];
                        Byte[] smallBuffer = new Byte[bytesExpected];
                        bytesRemaining = bytesExpected;
                        bufferLocation = 0;
                        // The timeout is set on the underlying stream, so every blocking Read
                        // below waits at most timeoutMS.
                        BaseStream.ReadTimeout = timeoutMS;
                        // Stale input is discarded before writing, so only bytes that arrive after
                        // this request are counted as its reply.
                        DiscardInBuffer();
                        DiscardOutBuffer();
                        Write(outputBuffer, 0, bytesToSend);
                        DateTime timer = DateTime.Now + TimeSpan.FromMilliseconds(timeoutMS);
                        Boolean keepReading = true;
                        do
                        {
                            numberBytesRead = 0;
                            try
                            {
                                // Each Read asks only for the bytes still missing, so the total
                                // can never exceed bytesExpected and buffer cannot overflow. With
                                // bytesExpected 10 and 4 bytes read, the next call asks for 6.
                                numberBytesRead = BaseStream.Read(smallBuffer, 0, bytesRemaining);

                            }
                            catch (Exception)
                            {
                                // A read that throws, such as the stream ReadTimeout of timeoutMS
                                // expiring, clears the loop flag and marks the call as failed, so
                                // the loop ends after this pass.
                                keepReading = false;
                                success = false;
                            }
                            bytesRemaining -= numberBytesRead;
                            for (Int32 i = 0; i < numberBytesRead; i++)
                            {
                                buffer[bufferLocation++] = smallBuffer[i];
                            }
                            // The loop also ends once the deadline set after the write has passed,
                            // even if every read so far returned without throwing.
                            keepReading = keepReading && (timer > DateTime.Now);
                        } while ((bytesRemaining > 0) & keepReading);
                        // The whole buffer is copied, bytesExpected bytes long, including any
                        // unfilled zero tail, so inputBuffer must be at least bytesExpected long
                        // or CopyTo throws and the outer catch returns false.
                        buffer.CopyTo(inputBuffer, 0);
                        if (bufferLocation != bytesExpected)
                        {
                            success = false;
                        }
                        // On return bytesExpected holds the count actually received. The method
                        // returns true only when that count equals the requested count and no read
                        // threw.
                        bytesExpected = bufferLocation;
                    }
                }
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Writes the specified text to the serial port, then waits for a response of the expected size
        /// until the terminator character sequence is present at the end of the reply, or timeoutMilliseconds 
        /// has passed.
        /// </summary>
        /// <param name="text">The text to write to the serial port.</param>
        /// <param name="terminator">The text that signifies the end of the response.</param>
        /// <param name="expectedLength">The number of characters to be expected on the return.</param>
        /// <param name="timeoutMilliseconds">The length of time to wait before assuming no more response</param>
        /// <returns>Response string</returns>
        public String SendReceive(String text, String terminator, Int32 expectedLength, Int32 timeoutMilliseconds)
        {
            String response = "";
            // Writing and reading happen under one lock, so a request and its reply are never
            // interleaved with another client's traffic.
            lock (m_thisLock)
            {
                Char[] buffer = new Char[MAX_RETURN_BUFFER_SIZE];
                Int32 receivedCharCount = 0;

                try
                {
                    // Clear the input buffer
                    DiscardInBuffer();

                    // Send the data and flush all buffers
                    WriteLine(text);
                    Thread.Sleep(0);
                    // With no terminator and a length of 0, as used by Send, the text is written
                    // and the empty string is returned without reading.
                    if ((terminator.Length > 0) || (expectedLength != 0))
                    {
                        // A length of -1 means reading is limited only by the 1024-character
                        // buffer.
                        if (expectedLength == -1)
                        {
                            expectedLength = MAX_RETURN_BUFFER_SIZE;
                        }
                        Int32 bytesAvailable = BytesToRead;
                        DateTime timer = DateTime.Now + TimeSpan.FromMilliseconds(timeoutMilliseconds);
                        Boolean keepReading = true;
                        // A negative length other than -1 skips the read loop entirely.
                        Boolean moreToRead = (expectedLength > 0);
                        Boolean withinTimeout = true;
                        Boolean noTerminator = false;
                        Int32 index;
                        Char[] termstr = terminator.ToCharArray();
                        while (keepReading && moreToRead && withinTimeout)
                        {
                            if (bytesAvailable > 0)
                            {
                                // The deadline restarts whenever data is present, so
                                // timeoutMilliseconds is the longest allowed silence, not a limit
                                // on the whole reply. With 50 ms, a reply that keeps arriving in
                                // bursts less than 50 ms apart is read to the end.
                                timer = DateTime.Now + TimeSpan.FromMilliseconds(timeoutMilliseconds);
                                if (terminator.Length > 0)
                                {
                                    // In terminator mode characters are read one at a time, so
                                    // reading stops exactly at the terminator and any bytes after
                                    // it stay in the port.
                                    while ((bytesAvailable > 0) && (keepReading) && (receivedCharCount < expectedLength))
                                    {
                                        Read(buffer, receivedCharCount, 1);
                                        receivedCharCount++;
                                        if (receivedCharCount >= terminator.Length)
                                        {
                                            keepReading = true;
                                            noTerminator = false;
                                            index = 0;

                                            while (index < terminator.Length)
                                            {
                                                // This compares the last terminator.Length
                                                // characters received with the terminator. With
                                                // terminator "\r\n" and 5 characters received,
                                                // buffer[3] and buffer[4] are checked.
                                                if (buffer[(receivedCharCount - terminator.Length) + index] != termstr[index])
                                                {
                                                    noTerminator = true;
                                                    break;
                                                }
                                                index++;
                                            }

                                            if (!noTerminator)
                                            {
                                                keepReading = false;
                                            }
                                        }

                                        bytesAvailable = BytesToRead;
                                    }
                                    // Reaching expectedLength without seeing the terminator also
                                    // ends the loop, and the reply is then trimmed as if it ended
                                    // with the terminator.
                                    moreToRead = (receivedCharCount < expectedLength) && keepReading;
                                }
                                else
                                {
                                    if (expectedLength > 0)
                                    {
                                        // Reads the smaller of what is available and what is still
                                        // missing, so the count never passes expectedLength. With
                                        // 10 expected, 7 received and 5 available, 3 are read.
                                        Int32 toRead = (expectedLength - receivedCharCount) >= bytesAvailable ? bytesAvailable : (expectedLength - receivedCharCount);
                                        Read(buffer, receivedCharCount, toRead);
                                        receivedCharCount += toRead;
                                        moreToRead = (receivedCharCount < expectedLength);
                                    }
                                }
                            }
                            else
                            {
                                // The deadline is checked only while no data is waiting, so a
                                // steady stream of data never times out here.
                                withinTimeout = timer > DateTime.Now;
                                moreToRead = receivedCharCount < expectedLength;
                            }
                            // Sleep(0) yields the rest of the time slice on each pass, so this
                            // loop polls BytesToRead without ever blocking.
                            Thread.Sleep(0);
                            bytesAvailable = BytesToRead;
                        }
                        if (receivedCharCount > 0)
                        {
                            if (terminator.Length > 0)
                            {
                                // The terminator length is removed from the end of the reply. A
                                // reply made of the terminator alone gives an empty string.
                                if ((receivedCharCount - terminator.Length) > 0)
                                {
                                    response = new String(buffer, 0, receivedCharCount - terminator.Length);
                                }
                            }
                            else
                            {
                                response = new String(buffer, 0, receivedCharCount);
                            }
                        }
                    }


                }
                catch (Exception readReceiveError)
                {
                    // On failure the reply is empty and the exception message goes to LastError.
                    mLastError = readReceiveError.Message;
                }
            }

            return response;
        }

        #region Props & Methods

        /// <summary>
        /// Gets or sets the communications port number.
        /// </summary>
        public Byte CommPort
        {
            get { return m_commPort; }
            set 
            { 
                m_commPort = value;
                UpdatePortName();
            }
        }

        /// <summary>
        /// Gets or sets the name of the port in use.
        /// </summary>
        public new string PortName
        {
            get
            {
                return base.PortName;
            }
            set
            {
                base.PortName = value;
                // This keeps m_commPort in step with the name. A value shorter than four
                // characters, or one that does not end in a number from 0 to 255, throws, so the
                // prefix must be exactly three characters.
                m_commPort = Byte.Parse(value.Substring(3));
            }
        }

        public Int32 MinimumWaitTime
        {
            get { return mMinimumWaitTime; }
            set { mMinimumWaitTime = value; }
        }

        public String LastError()
        {
            return mLastError;
        }

        /// <summary>
        /// Returns the BaudRateCode that corresponds to the specified baud rate.
        /// </summary>
        /// <param name="baudRate">The baud rate to be converted to the corresponding BaudRateCode.</param>
        /// <returns></returns>
        public static BaudRateCode GetBaudRateCode(Int32 baudRate)
        {
            // This starting value is never returned because every unmatched rate throws.
            BaudRateCode baudRateCode = BaudRateCode.Baud230400;

            switch (baudRate)
            {
                case 1200:
                    baudRateCode = BaudRateCode.Baud1200;
                    break;
                case 2400:
                    baudRateCode = BaudRateCode.Baud2400;
                    break;
                case 4800:
                    baudRateCode = BaudRateCode.Baud4800;
                    break;
                case 9600:
                    baudRateCode = BaudRateCode.Baud9600;
                    break;
                case 19200:
                    baudRateCode = BaudRateCode.Baud19200;
                    break;
                case 38400:
                    baudRateCode = BaudRateCode.Baud38400;
                    break;
                case 56000:
                    baudRateCode = BaudRateCode.Baud56000;
                    break;
                case 57600:
                    baudRateCode = BaudRateCode.Baud57600;
                    break;
                case 115200:
                    baudRateCode = BaudRateCode.Baud115200;
                    break;
                case 128000:
                    baudRateCode = BaudRateCode.Baud128000;
                    break;
                case 230400:
                    baudRateCode = BaudRateCode.Baud230400;
                    break;
                case 256000:
                    baudRateCode = BaudRateCode.Baud256000;
                    break;
                case 460800:
                    baudRateCode = BaudRateCode.Baud460800;
                    break;
                default:
                    // Only the listed rates are accepted. Any other value, including the 14400
                    // that some devices use, throws.
                    throw new Exception("Invalid baud rate");
            }

            return baudRateCode;
        }

        /// <summary>
        /// Returns the baud rate that corresponds to the specified baud rate code.
        /// </summary>
        /// <param name="baudRateCode">The baud rate code to be converted to the corresponding Int32 baud rate.</param>
        /// <returns>Baud rate as an Int32</returns>
        public static Int32 GetBaudRateFromCode(BaudRateCode baudRateCode)
        {
            // An enum value outside the defined codes falls through to this value, 115200.
            Int32 baudRate = DEFAULT_BAUD_RATE;

            switch (baudRateCode)
            {
                case BaudRateCode.Baud1200:
                    baudRate = 1200;
                    break;
                case BaudRateCode.Baud2400:
                    baudRate = 2400;
                    break;
                case BaudRateCode.Baud4800:
                    baudRate = 4800;
                    break;
                case BaudRateCode.Baud9600:
                    baudRate = 9600;
                    break;
                case BaudRateCode.Baud19200:
                    baudRate = 19200;
                    break;
                case BaudRateCode.Baud38400:
                    baudRate = 38400;
                    break;
                case BaudRateCode.Baud56000:
                    baudRate = 56000;
                    break;
                case BaudRateCode.Baud57600:
                    baudRate = 57600;
                    break;
                case BaudRateCode.Baud115200:
                    baudRate = DEFAULT_BAUD_RATE;
                    break;
                case BaudRateCode.Baud128000:
                    baudRate = 128000;
                    break;
                case BaudRateCode.Baud230400:
                    baudRate = 230400;
                    break;
                case BaudRateCode.Baud256000:
                    baudRate = 256000;
                    break;
                case BaudRateCode.Baud460800:
                    baudRate = 460800;
                    break;
                default:
                    break;
            }

            return baudRate;
        }

        /// <summary>
        /// Returns the next BaudRateCode in a list of available BaudRateCodes.
        /// </summary>
        /// <param name="baudRateCode">Starting BaudRateCode</param>
        /// <returns></returns>
        public static BaudRateCode GetNextBaudRateCode(BaudRateCode baudRateCode)
        {
            // This relies on the enum members being declared in rising rate order with no explicit
            // values. Adding a rate out of order would break the stepping.
            baudRateCode++;
            if (baudRateCode > BaudRateCode.Baud460800)
            {
                // Stepping past the highest rate wraps to the lowest, so 460800 leads to 1200.
                baudRateCode = BaudRateCode.Baud1200;
            }

            return baudRateCode;
        }

        /// <summary>
        /// Returns the next baud rate in a list of available baud rates.
        /// </summary>
        /// <param name="baudRate">Starting baud rate</param>
        /// <returns></returns>
        public static Int32 GetNextBaudRate(Int32 baudRate, Int32[] baudRates)
        {
            if (baudRates.Length == 0)
            {
                return baudRate;
            }

            Int32 baudRateIdx = -1;

            // find index of starting baud rate
            for (Int32 idx = 0; idx < baudRates.Length; idx++)
            {
                // A match counts only if a different value follows it, so the last entry and runs
                // of equal values are skipped. For {9600, 9600, 19200} with 9600 the match is
                // index 1, giving 19200.
                if (baudRates[idx] == baudRate && ((idx + 1) < baudRates.Length) && baudRates[idx + 1] != baudRate)
                {
                    baudRateIdx = idx;
                    break;
                }
            }

            // if baud rate wasn't found, or it was the last one, just return the first one
            if (baudRateIdx == -1 || (baudRateIdx == (baudRates.Length - 1)))
            {
                // An empty-free list with no usable match starts over at its first entry. With
                // {9600, 19200} and 19200 the result is 9600.
                return baudRates[0];
            }

            // otherwise return the next element in the array
            return baudRates[baudRateIdx + 1];
        }

        /// <summary>
        /// Returns the next baud rate in a list of available baud rates.
        /// </summary>
        /// <param name="baudRate">Starting baud rate</param>
        /// <returns></returns>
        public static Int32 GetNextBaudRate(Int32 baudRate, String[] baudRates)
        {
            Int32[] baudRatesInt = new Int32[baudRates.Length];
            for (Int32 idx = 0; idx < baudRates.Length; idx++)
            {
                if(!Int32.TryParse(baudRates[idx], out baudRatesInt[idx]))
                {
                    // Entries that are not numbers become -1, so a start rate of -1 could match
                    // them.
                    baudRatesInt[idx] = -1;
                }
            }

            return GetNextBaudRate(baudRate, baudRatesInt);
        }

        /// <summary>
        /// Returns the next baud rate in a list of available baud rates.
        /// </summary>
        /// <param name="baudRate">Starting baud rate</param>
        /// <returns></returns>
        public static Int32 GetNextBaudRate(Int32 baudRate)
        {
            // This throws for any rate that GetBaudRateCode does not list.
            return GetBaudRateFromCode(GetNextBaudRateCode(GetBaudRateCode(baudRate)));
        }
        #endregion
    }
}
