using System;
using MIVOTO.Core;
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.J1939;
using MIVOTO.RP1210.API;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.Diagnostics;

namespace MIVOTO.Datalink.RP1210.API
{
    // ReSharper disable once InconsistentNaming
    public class RP1210API
    {

        /// <summary>
        /// Signatures for the driver exports, bound at run time through GetDelegate. Parameter
        /// order and widths must match the exported functions, or the call corrupts the stack.
        /// </summary>
        internal delegate short RP1210ClientConnect(Int32 hWndClient, short nDeviceId, string fpchProtocol, Int32 lSendBuffer, Int32 lReceiveBuffer, short nIsAppPacketizingIncomingMsgs);
        internal delegate short RP1210ClientDisconnect(short nDeviceId);
        internal delegate short RP1210GetErrorMsg(short errorCode, StringBuilder description);
        internal delegate short RP1210GetHardwareStatus(short nClientId, IntPtr fpchClientInfo, short nInfoSize, short nBlockOnSend);
        internal delegate short RP1210ReadMessage(short nClientId, System.IntPtr fpchAPIMessage, short nBufferSize, short nBlockOnRead);
        internal delegate void RP1210ReadVersion([MarshalAs(UnmanagedType.LPStr)] StringBuilder fpchDllMajorVersion, [MarshalAs(UnmanagedType.LPStr)] StringBuilder fpchDllMinorVersion, [MarshalAs(UnmanagedType.LPStr)] StringBuilder fpchAPIMajorVersion, [MarshalAs(UnmanagedType.LPStr)] StringBuilder fpchAPIMinorVersion);
        internal delegate short RP1210SendCommand(short nCommandNumber, short nClientId, IntPtr fpchClientCommand, short nMessageSize);
        internal delegate short RP1210SendMessage(short nClientId, IntPtr fpchClientMessage, short nMessageSize, short nNotifyStatusOnTx, short nBlockOnSend);

        /// <summary>
        /// Internal lock that is used to prevent simultaneous transmissions of messages.
        /// </summary>
        /// <remarks>
        /// If two calls attempt to invoke transmission, one will hang.
        /// This prevents transmitting a message while one is already in transmission.
        /// </remarks>
        private static readonly object TransmitLock = new object();

        /// <summary>
        /// Pointer to the unmanaged DLL.  This must stay at a constant address, 
        /// or some very weird things will happen.
        /// </summary>
        private static IntPtr _dllLibPtr = IntPtr.Zero;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr LoadLibrary([In] string dllName);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern Boolean FreeLibrary([In] IntPtr handle);

        [DllImport("kernel32", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern IntPtr GetProcAddress([In] IntPtr hModule, [In] [MarshalAs(UnmanagedType.LPStr)] string procName);

        /// <summary>
        /// Gets a delegate that points to the unmanaged function represented by this delegate
        /// </summary>
        /// <param name="procName">Name of the exported function.</param>
        /// <param name="delegateType">Type of the delegate to create.</param>
        /// <param name="dllName">Path of the DLL to load if it is not loaded yet.</param>
        /// <returns>A delegate that calls the unmanaged function.</returns>
        private static Delegate GetDelegate(string procName, Type delegateType, string dllName)
        {
            // The library is loaded once per process and the handle is shared by every later
            // lookup, whatever dllPath is passed then.
            if (_dllLibPtr == IntPtr.Zero)
            {
                TryLoadLibrary(dllName);
            }
            // GetProcAddress returns zero when the export is missing, so a driver lacking a
            // function fails here before any call is made.
            IntPtr unmanagedFuncPtr = GetProcAddress(_dllLibPtr, procName);
            if (unmanagedFuncPtr == IntPtr.Zero)
                throw new EntryPointNotFoundException("Function: " + procName);

            return Marshal.GetDelegateForFunctionPointer(unmanagedFuncPtr, delegateType);
        }




        #region public functions
        /// <summary>
        /// Returns the client id given by the driver. Values above 127 are error codes, and here
        /// they end up as a Win32Exception that wraps the data-link exception.
        /// </summary>
        public static short ClientConnect(string dllPath, short deviceId)
        {
            try
            {
                if (_dllLibPtr == IntPtr.Zero)
                {
                    TryLoadLibrary(dllPath);
                }

                // The client is always opened on the J1939 protocol with zero buffer sizes and no
                // application packetizing.
                var rp1210ClientConnect = (RP1210ClientConnect) GetDelegate("RP1210_ClientConnect", typeof (RP1210ClientConnect), dllPath);
                // we must set the client handle to 0 (HWND_CLIENT 0xFFFF no longer valid. per RP spec
                var status = rp1210ClientConnect(0, deviceId, "J1939", 0, 0, 0);

                // The driver returns codes 0..127 as valid client ids and codes above 127 as
                // errors. The same 127 threshold is used for every call in this class.
                if (status > 127)
                {
                    string errString = GenerateErrorString(dllPath, status);
                    throw new MIVOTODataLinkException("Error connecting to RP1210 device: " + errString,
                        MIVOTODataLinkException.ExceptionReason.RequestedFailed);

                }
                return status;
            }
            catch (Exception e)
            {
                // Every failure, including the data-link exception thrown above, is rethrown as a
                // Win32Exception, with the original exception text as the message.
                throw new Win32Exception(Marshal.GetLastWin32Error(), e.ToString());
            }
        }

        /// <summary>
        /// Stores the handle before checking it, so a failed load leaves the handle at zero and the
        /// next call tries the load again.
        /// </summary>
        private static void TryLoadLibrary(string dllPath)
        {
            _dllLibPtr = LoadLibrary(dllPath);
            if (_dllLibPtr == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        public static short ClientDisconnect(short clientId, string dllPath)
        {
            try
            {
                var clientDisconnect = (RP1210ClientDisconnect)GetDelegate("RP1210_ClientDisconnect", typeof(RP1210ClientDisconnect), dllPath);
                var status = clientDisconnect(clientId);
                if (status > 127)
                {
                    // A client that is already disconnected is not treated as a failure, so
                    // disconnecting twice does not throw.
                    if (status != 129) // ClientNotConnected
                    {
                        throw new MIVOTODataLinkException("Error during ClientDisconnect: " + GenerateErrorString(dllPath, status), MIVOTODataLinkException.ExceptionReason.DataWriteFailure);
                    }
                }
                return status;
            }
            catch (Exception e)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), e.ToString());
            }
        }

        /// <summary>
        /// Sets all filter states to common Pass.
        /// </summary>
        /// <remarks>
        /// If only one pass is used, it is suggested to use this function to set all filter states to the limited number of Transmit ID's.
        /// If more than one pass is used, the application should identify all filter and block message ID needs and fill the appropriate blocks.
        /// The hardware connected via the RP initialization code should use these states to properly set filter hardware (CAN-J1939).
        /// Is assuming use of a target address (Destination Address) to transmit directly to one controller.
        /// </remarks>
        /// <param name="clientId">Represents a loosely connected connection. When multiple clients are connected, the RP 1210 initialization code uses these ClientID to route CAN messages to the proper DLL.</param>
        /// <param name="dllPath">Dynamic Link Library path containing the device-specific RP1210 API.</param>
        public static short SetAllFilterStatesToPass(short clientId, string dllPath)
        {
            // The one-byte array only gives a pinnable buffer. SendCommand sends a length of zero
            // for this command.
            return SendCommand(clientId, dllPath, Rp1210Commands.SetAllFilterStatesToPass, new byte[1]);
        }

        /// <summary>
        /// Sets J1939 source address controller filter to Pass, used to communicate with controller with same source address as the diagnostics device.
        /// </summary>
        /// <remarks>
        /// Use this function at the time of communication establishment (Ignition On).
        /// </remarks>
        /// <param name="clientId">Represents a loosely connected connection. When multiple clients are connected, the RP 1210 initialization code uses these ClientID to route CAN messages to the proper DLL.</param>
        /// <param name="dllPath">Dynamic Link Library path containing the device-specific RP1210 API.</param>
        /// <param name="sourceAddress">The source address to pass, identifies a single controller.</param>
        public static short SetMessageFilteringForJ1939_SourceAddress(short clientId, string dllPath, byte sourceAddress)
        {
            // Seven-byte filter block: a subtype byte, then three PGN bytes, then the source
            // address and a trailing zero.
            var commandData = new byte[7];

            commandData[0] = 4; // command sub type for J1939,
            commandData[1] = 0;
            commandData[2] = 0;

            // PGN Filter 0 to ‘block all message’
            commandData[3] = 0;
            commandData[4] = 0;

            // Set source address to be passed by the applicable filter
            commandData[5] = sourceAddress;

            //Block Size, is not Included in the command
            commandData[6] = 0;

            return SendCommand(clientId, dllPath, Rp1210Commands.SetMessageFilteringForJ1939, commandData);
        }

        /// <summary>
        /// Protects a specific source address from use, should be used with the address is in use
        /// </summary>
        public static short ProtectJ1939Address(short clientId, string dllPath, byte address)
        {
            // Ten bytes: the address, the tool's eight-byte NAME and the blocking flag.
            var status = SendCommand(clientId, dllPath, Rp1210Commands.ProtectJ1939Address, new byte[] { address, 0xed, 0x5f, 0x84, 0x17, 0x00, 0x81, 0x00, 0x00, 0x00 }, 10);
            if (status > 127)
            {
                var errString = GenerateErrorString(dllPath, status);
                var errPrefix = "Error during ProtectJ1939Address: ";
                var completeErrString = errPrefix + errString;
                throw new MIVOTODataLinkException(completeErrString, MIVOTODataLinkException.ExceptionReason.AddressInUse);
            }
            return status;
        }

        /// <summary>
        /// Enables or disables the echoing of transmitted messages.
        /// While echoing transmitted messages, incoming messages will be echoed with the "New Source Address" as this source address.
        /// No echoing of transmitted messages will place incoming messages with "New Source Address" as the source address specified in the transmit queue, for the transmit message.
        /// </summary>
        /// <remarks>
        /// This command is necessary only for adapters that normally do not echo transmitted messages,
        /// but the application needs to record all of the transmitted messages.
        /// </remarks>
        /// <param name="clientId">Represents a loosely connected connection. When multiple clients are connected, the RP 1210 initialization code uses these ClientID to route CAN messages to the proper DLL.</param>
        /// <param name="dllPath">Dynamic Link Library path containing the device-specific RP1210 API.</param>
        /// <param name="echo">True to enable echo, false to disable</param>
        public static short EnableEcho(short clientId, string dllPath, bool echo)
        {
            // One byte holds the echo flag: 1 turns echo on and 0 turns it off.
            byte[] commandData = { 0 };
            
            if (echo)
                commandData[0] = 1;

            var status = SendCommand(clientId, dllPath, Rp1210Commands.SetEchoTransmittedMessages, commandData);
            if (status > 127)
            {
                var errString = GenerateErrorString(dllPath, status);
                var errPrefix = "Error during EnableEcho: ";
                var completeErrString = errPrefix + errString;
                throw new MIVOTODataLinkException(completeErrString, MIVOTODataLinkException.ExceptionReason.DataWriteFailure);
            }
            return status;
        }

        /// <summary>
        /// The version strings are read into 256-character buffers and then dropped, so this call
        /// only shows that the export exists and can be called.
        /// </summary>
        public static void ReadVersion(string dllPath)
        {
            RP1210ReadVersion rp1210ReadVersion = (RP1210ReadVersion)GetDelegate("RP1210_ReadVersion", typeof(RP1210ReadVersion), dllPath);
            StringBuilder dllMajorVersion = new StringBuilder(0x100);
            StringBuilder dllMinorVersion = new StringBuilder(0x100);
            StringBuilder apiMajorVersion = new StringBuilder(0x100);
            StringBuilder apiMinorVersion = new StringBuilder(0x100);

            rp1210ReadVersion(dllMajorVersion, dllMinorVersion, apiMajorVersion, apiMinorVersion);
        }

        /// <summary>
        /// Receives a message, this function is non-blocking so will return if no message is available in the buffer
        /// </summary>
        /// <remarks>
        /// NOTE: you must swap byte 1 with byte 0 for SP messages
        /// NOTE: this function converts system time stamp to microseconds
        /// NOTE: the response message format is (according to TMC RP spec):
        ///     Time stamp in microseconds*, 4 bytes
        ///     Echoed transmit byte, 1 byte - the first byte of the header if "Echo transmit messages" is enabled
        ///     CAN Id/J1939 Header (Priority, PGN, Source address, Destination address), 4 bytes
        ///     CAN/J1939 extended data field, 1-8 bytes
        /// </remarks>
        /// <returns>A J1939 receive message, if one is available</returns>
        public static J1939RxMsgType J1939MsgRxNonBlocking(short id, string dllPath, bool echo, int timestampWeight)
        {
            return J1939MsgRx(id, dllPath, echo, timestampWeight, false);
        }

        /// <summary>
        /// Receives a message, this function will block until a message is available
        /// </summary>
        /// <remarks>
        /// NOTE: you must swap byte 1 with byte 0 for SP messages
        /// NOTE: this function converts system time stamp to microseconds
        /// NOTE: the response message format is (according to TMC RP spec):
        ///     Time stamp in microseconds*, 4 bytes
        ///     Echoed transmit byte, 1 byte - the first byte of the header if "Echo transmit messages" is enabled
        ///     CAN Id/J1939 Header (Priority, PGN, Source address, Destination address), 4 bytes
        ///     CAN/J1939 extended data field, 1-8 bytes
        /// </remarks>
        /// <returns>A J1939 receive message</returns>
        public static J1939RxMsgType J1939MsgRx(short id, string dllPath, bool echo, int timestampWeight)
        {
            return J1939MsgRx(id, dllPath, echo, timestampWeight, true);
        }

        /// <summary>
        /// Reads one frame into a 1000-byte buffer. A positive return is the frame length, zero
        /// means no message, and a negative value is an error code.
        /// </summary>
        private static J1939RxMsgType J1939MsgRx(short id, string dllPath, bool echo, int timestampWeight, bool isBlocking)
        {
            Stopwatch stopWatch = new Stopwatch();
            try
            {
                stopWatch.Start();

                // The check runs after the stopwatch has started, so the finally block still stops
                // it when the exception is thrown.
                if (timestampWeight <= 0)
                {
                    throw new ArgumentException("TimeStamp Weight must be greater than zero.");
                }

                byte[] j1939Response = new byte[1000];

                var readMessage = (RP1210ReadMessage)GetDelegate("RP1210_ReadMessage", typeof(RP1210ReadMessage), dllPath);
                // The buffer stays pinned only for the native call. The driver must not keep the
                // pointer after it returns.
                var pinnedPc = GCHandle.Alloc(j1939Response, GCHandleType.Pinned); // pin the managed memory (like fixed)
                Int16 iMessageLength = readMessage(id, pinnedPc.AddrOfPinnedObject(), 1000, (Int16)(isBlocking ? 1 : 0));
                pinnedPc.Free();
                
                J1939RxMsgType msg = new J1939RxMsgType();
                if (0 < iMessageLength)
                {
                    msg = ParseJ1939RxFrame(j1939Response, iMessageLength, echo, timestampWeight);
                }
                else if (iMessageLength < 0)
                {
                    throw new MIVOTODataLinkException("Error during J1939MsgRx: " + GenerateErrorString(dllPath, iMessageLength), MIVOTODataLinkException.ExceptionReason.DataWriteFailure);
                }
                return msg;
            }
            finally
            {
                stopWatch.Stop();
            }
        }

 
        /// <returns>returns 0 if nothing to clear</returns>
        public static Int16 ClearRxBuffer(Int16 id, string dllPath)
        {
            byte[] j1939Response = new byte[1000];

            var readMessage = (RP1210ReadMessage)GetDelegate("RP1210_ReadMessage", typeof(RP1210ReadMessage), dllPath);

            // pin the managed memory (like fixed)
            GCHandle pinnedPc = GCHandle.Alloc(j1939Response, GCHandleType.Pinned);

            // Starts at 1 so the loop runs at least once. The loop drains frames without blocking
            // until the driver reports empty (0) or an error (negative).
            short iMessageLength = 1;
            while (iMessageLength>0)
            {
                iMessageLength = readMessage(id, pinnedPc.AddrOfPinnedObject(), 1000, 0);
            }

            // done with the call, free for garbage collector
            pinnedPc.Free();

            // A negative final value means the drain stopped on a driver error, not on an empty
            // queue.
            if (iMessageLength == 0)
            {
                return iMessageLength;
            }
            throw new MIVOTODataLinkException("Error during ClearRxBuffer: " + GenerateErrorString(dllPath, iMessageLength), MIVOTODataLinkException.ExceptionReason.DataWriteFailure);

        }


        /// <returns> Status information of the device.</returns>
        public static RP1210HardwareStatusInfo GetHardwareStatus(short id, string dllPath)
        {

            try
            {
                // Only the first four of the 16 bytes are decoded. Bytes 0..1 hold the CAN status
                // and bytes 2..3 hold the J1939 status.
                byte[] clientInfo = new byte[16];

                var getHardwareStatus = (RP1210GetHardwareStatus)GetDelegate("RP1210_GetHardwareStatus", typeof(RP1210GetHardwareStatus), dllPath);

                var pinnedPc = GCHandle.Alloc(clientInfo, GCHandleType.Pinned);

                // The last argument asks the driver to block until the status is available.
                var status = getHardwareStatus(id, pinnedPc.AddrOfPinnedObject(), 16, 1);

                pinnedPc.Free();

                if (status > 127)
                {
                    throw new MIVOTODataLinkException("Error during GetHArdwareStatus" + GenerateErrorString(dllPath, status), MIVOTODataLinkException.ExceptionReason.DataWriteFailure);
                }

                byte[] hardwareStatus = new byte[2];
                byte[] j1939Status = new byte[2];

                // first two bytes are for CAN, the next two for j1939
                Array.Copy(clientInfo, 0, hardwareStatus, 0, 2);
                Array.Copy(clientInfo, 2, j1939Status, 0, 2);
                // The flag fields keep the masked bit value, so a set flag reads as 1, 2 or 4
                // rather than 1.
                RP1210HardwareStatusInfo hardwareStatusInfo = new RP1210HardwareStatusInfo
                {
                    HardwareLocated = hardwareStatus[0] & 0x01,
                    HardwareInternal = hardwareStatus[0] & 0x02,
                    HardwareExternal = hardwareStatus[0] & 0x04,
                    HardwareNumberOfClients = hardwareStatus[1],
                    J1939Activated = j1939Status[0] & 0x01,
                    J1939TrafficDetected = j1939Status[0] & 0x02,
                    J1939BusOff = j1939Status[0] & 0x04,
                    J1939NumberOfClients = j1939Status[1]
                };

                return hardwareStatusInfo;
            }
            catch (Exception e)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), e.ToString());
            }

        }

        /// <summary>
        /// Sends are serialized across threads by TransmitLock, so one blocking send holds up every
        /// other sender.
        /// </summary>
        public static short J1939MsgTx(short id, string dllPath, J1939TxMsgType txMsg)
        {
            short status = 0;
            // we want to know how long this process takes
            var stopWatch = new Stopwatch();
            lock (TransmitLock)
            {
                try
                {
                    RP1210SendMessage sendMessage = (RP1210SendMessage)GetDelegate("RP1210_SendMessage", typeof(RP1210SendMessage), dllPath);
                    byte[] buf = J1939TxFrame(txMsg);

                    // pin the managed memory (like fixed)
                    var pinnedPc = GCHandle.Alloc(buf, GCHandleType.Pinned);
                    stopWatch.Start();

                    // The send blocks until the driver finishes. Tx status notification is turned
                    // off.
                    status = sendMessage(id, pinnedPc.AddrOfPinnedObject(), (Int16) buf.Count(), 0 /*notify status on tx*/, 1 /*blocking send*/);

                    stopWatch.Stop();
                    // always release the pinned memory
                    pinnedPc.Free();

                    // Codes 1..127 are returned to the caller without an exception.
                    if ((0 < status) && (status <= 127))
                    {
                        // buffer full - nothing to do
                    }
                    else if (status == 0)
                    {
                        //do nothing - success
                    }
                    else if (status > 127)
                    {
                        // Every code above 127, including 210, is handled by this branch, so the
                        // timeout branch below is never reached.
                        throw new MIVOTODataLinkException("Error during J1939MsgTx: " + GenerateErrorString(dllPath, status), MIVOTODataLinkException.ExceptionReason.DataWriteFailure);
                    }
                    else if (status == 210)
                    {
                        throw new TimeoutException("Error during J1939MsgTx: " + GenerateErrorString(dllPath, status));
                    }
                }
                catch (TimeoutException)
                {
                    // cannot log this here 
                }
            }
            return status;
        }

        public static void Dispose(string dllPath)
        {
        }

        #endregion

        /// <summary>
        /// Reads one received frame of the given length (a positive ReadMessage result) into a
        /// J1939 message: timestamp, echo byte when echo is on, PGN, priority, source,
        /// destination, data.
        /// </summary>
        public static J1939RxMsgType ParseJ1939RxFrame(byte[] j1939Response, int iMessageLength, bool echo, int timestampWeight)
        {
            var offset = 0;

            if (echo)
                offset = 1;

            // The prolog is a 4-byte timestamp, then the echo byte if echo is on, then a
            // 6-byte header. With echo on the data starts at 11, with echo off at 10.
            int messageProlog = offset + 10;
            // A frame shorter than the prolog gives a negative length, and the array
            // allocation below then throws.
            int dataLength = iMessageLength - messageProlog;

            byte[] timeStamp = new byte[4];
            byte[] msgData = new byte[dataLength];
            byte[] msgPGN = new byte[2];
            byte[] msgSource = new byte[1];
            byte[] msgDestination = new byte[1];

            Array.Copy(j1939Response, 8 + offset, msgSource, 0, 1);
            Array.Copy(j1939Response, 9 + offset, msgDestination, 0, 1);
            // Only the low two bytes of the PGN are copied, and they are read
            // little-endian. The third PGN byte at offset 6 is ignored.
            Array.Copy(j1939Response, 4 + offset, msgPGN, 0, 2);

            UInt16 uiMsgPGN = BitConverter.ToUInt16(msgPGN, 0);
            Array.Copy(j1939Response, timeStamp, 4);
            // The timestamp is big-endian. Bytes 00 00 01 00 give 256 ticks.
            UInt32 uiTimeStamp = (UInt32)((timeStamp[0] << 24) | (timeStamp[1] << 16) | (timeStamp[2] << 8) | timeStamp[3]);
            Array.Copy(j1939Response, messageProlog, msgData, 0, dataLength);

            // The PGN fills bits 8 and up, and the source address fills the low byte. For
            // example, PGN 0xFEEE from source 0x00 gives 0xFEEE00.
            var newAddress = (((UInt32)uiMsgPGN << 8) | msgSource[0]);

            // consider PDU2 PGNs have no physical target
            if (msgDestination[0] <= 0xFE) // at most 254 controllers on the bus.
            {
                // The destination is ORed into bits 8..15, which overlap the low PGN byte.
                // The low byte of the PGN is not replaced.
                newAddress |= (((UInt32)msgDestination[0]) << 8);
            }

            // Converts ticks to seconds. For example, 256 ticks at a weight of 1000
            // microseconds is 0.256 seconds.
            return new J1939RxMsgType(newAddress, uiMsgPGN, msgDestination[0], msgSource[0], ((double)uiTimeStamp * timestampWeight) / 1000000, msgData);
        }

        /// <summary>
        /// The frame SendMessage takes for a J1939 message: its 6-byte header, then the data.
        /// </summary>
        public static byte[] J1939TxFrame(J1939TxMsgType txMsg)
        {
            byte[] j1939Header = new byte[6];
            // We must format the tx message header according to soft-voltage protocol interpretation from:
            // TMC J1939 RP 1210 API, Definition
            // Data, J.1 - CAN network messages, Subclause
            // "Blocking Read and Send command" order of bytes- per Figure J.1, Intel to Motorola
            j1939Header[0] = (byte) ((txMsg.MsgPgn) & 0xFF); // LSB by default.
            // The PGN goes out as three bytes, least significant byte first.
            j1939Header[1] = (byte) ((txMsg.MsgPgn & 0xFF00) >> 8);
            j1939Header[2] = (byte) ((txMsg.MsgPgn & 0xFF0000) >> 16);
            j1939Header[3] = txMsg.Priority;
            j1939Header[4] = txMsg.MsgSource;
            j1939Header[5] = txMsg.MsgDestination;

            // J1939 protocol defines anything 254 < DA as a message to any controller, especially - PDUs
            if (txMsg.MsgDestination > 254)
            {
                // The high bit of the priority byte is set whenever the destination is
                // 255.
                j1939Header[3] |= 0x80; // PDU Specific == DA, Otherwise PDU == GE (Group Extension)
            }

            // concatenate the header and our data.
            byte[] buf = new byte[j1939Header.Length + txMsg.MsgData.Length];
            Buffer.BlockCopy(j1939Header, 0, buf, 0, j1939Header.Length);
            Buffer.BlockCopy(txMsg.MsgData, 0, buf, j1939Header.Length, txMsg.MsgData.Length);
            return buf;
        }

        #region shared functions

        /// <summary>
        /// Tries each J1939 device of the first adapter entry in turn and stops at the first one
        /// that returns a client id of 127 or less; a device that fails to connect is skipped.
        /// Returns 128 if there is no J1939 device or none connects. An empty sequence makes First
        /// throw.
        /// </summary>
        public static short TryRP1210ClientConnect(IEnumerable<RP1210IniInfoType> dlAs, string dllPath)
        {
            short status = 128;

            // we are not interested in protocols other than J1939.
            var filteredProtocols = dlAs.First().Protocols.Where(n => n.ProtocolString == "J1939");

            foreach (var protocol in filteredProtocols)
            {
                foreach (var device in protocol.Devices)
                {
                    try
                    {
                        status = ClientConnect(dllPath, device.DeviceID);
                    }
                    catch (Win32Exception)
                    {
                        status = 128;
                    }

                    // it works
                    if (status <= 127)
                        break;
                }
                if (status <= 127)
                    break;
            }

            return status;
        }

        /// <summary>
        /// Returns true only when the driver reports success (zero) for the lookup.
        /// </summary>
        private static bool GetErrorMsg(short errCode, StringBuilder message, string dllPath)
        {
            RP1210GetErrorMsg rp1210GetErrorMsg = (RP1210GetErrorMsg)GetDelegate("RP1210_GetErrorMsg", typeof(RP1210GetErrorMsg), dllPath);
            short returnVal = rp1210GetErrorMsg(errCode, message);
            return (returnVal == 0);
        }

        internal static short SendCommand(short clientId, string dllPath, Rp1210Commands commandType, byte[] commandData)
        {
            try
            {

                RP1210SendCommand sendCommand = (RP1210SendCommand)GetDelegate("RP1210_SendCommand", typeof(RP1210SendCommand), dllPath);
                var handle = GCHandle.Alloc(commandData, GCHandleType.Pinned);
                var length = commandData.Length;
                // This command is sent with a length of zero even though a buffer is pinned.
                if (commandType == Rp1210Commands.SetAllFilterStatesToPass)
                {
                    length = 0;
                }
                var status = sendCommand((short)commandType, clientId, handle.AddrOfPinnedObject(), (short)length);
                handle.Free();

                if (status > 127)
                {
                    throw new MIVOTODataLinkException("Error during SendCommand: " + GenerateErrorString(dllPath, status), MIVOTODataLinkException.ExceptionReason.DataWriteFailure);
                }

                return status;
            }
            catch (Exception e)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), e.ToString());
            }
        }

        /// <summary>
        /// The caller-supplied length is sent as given, with no check against the array size.
        /// Errors propagate without the Win32Exception wrapping used by the other overload.
        /// </summary>
        private static short SendCommand(short clientId, string dllPath, Rp1210Commands commandType, byte[] commandData, int length)
        {
            RP1210SendCommand sendCommand = (RP1210SendCommand)GetDelegate("RP1210_SendCommand", typeof(RP1210SendCommand), dllPath);
            var handle = GCHandle.Alloc(commandData, GCHandleType.Pinned);
            
            var status = sendCommand((short)commandType, clientId, handle.AddrOfPinnedObject(), (short)length);
            handle.Free();

            if (status > 127)
            {
                throw new MIVOTODataLinkException("Error during SendCommand w/Length: " + GenerateErrorString(dllPath, status), MIVOTODataLinkException.ExceptionReason.DataWriteFailure);
            }
            return status;
        }


        private static string GenerateErrorString(string dllPath, short result)
        {
            var errString = new StringBuilder(0xff);
            var errorMessage = new StringBuilder(200);
            // Negative codes from ReadMessage are made positive before the lookup, while the
            // displayed number keeps its sign.
            if (GetErrorMsg(Math.Abs(result), errString, dllPath))
            {
                errorMessage.Append("Error #:");
                errorMessage.Append(result.ToString());
                errorMessage.Append(". ");
                errorMessage.Append(errString.ToString());
            }
            else
            {
                errorMessage.Append("Error #:");
                errorMessage.Append(result.ToString());
                errorMessage.Append(". ");
                errorMessage.Append("No Description Available"); 
            }

            // Each error message is also written to the console.
            Console.WriteLine("{0}", errorMessage);
            return errorMessage.ToString();
        }
        #endregion

    }

    /// <summary>
    /// The flag values come straight from the bit masks in GetHardwareStatus.
    /// </summary>
    public class RP1210HardwareStatusInfo
    {
        public int HardwareLocated { get; set; }
        public int HardwareInternal { get; set; }
        public int HardwareExternal { get; set; }
        public byte HardwareNumberOfClients { get; set; }

        public int J1939Activated { get; set; }
        public int J1939TrafficDetected { get; set; }
        public int J1939BusOff { get; set; }
        public byte J1939NumberOfClients { get; set; }
    }
}
