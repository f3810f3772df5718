using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

using MIVOTO.Core.Data;
using MIVOTO.Core.Data.J1939;
using MIVOTO.Core.Data.MAP;
using MIVOTO.J1939.DM;
using NLog;

namespace MIVOTO.J1939.MAP
{
    /// <summary>
    /// J1939 specific stack handler
    /// </summary>
    public class J1939MAPProtocolStackHandler : IDisposable
    {
        #region Private fields

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// MAP session
        /// </summary>
        /// <remarks>
        /// This is received from the command prompt and represents the <see cref="MAPSession"/> that is executed
        /// </remarks>
        private MAPSession _mapSession;

        /// <summary>
        /// Device ID
        /// </summary>
        /// <remarks>
        /// Contains the current J1939 source ID of the device performing the MAP
        /// </remarks>
        private byte _deviceId;

        /// <summary>
        /// Tool ID
        /// </summary>
        /// <remarks>
        /// Contains the J1939 source address of the PC based tool
        /// </remarks>
        private byte _toolId;

        /// <summary>
        /// Timer
        /// </summary>
        /// <remarks>
        /// Used to send a timeout event when the MAP fails due to inactivity
        /// </remarks>
        private Timer _stateTimer;

        /// <summary>
        /// Protocol stack timer
        /// </summary>
        /// <remarks>
        /// Used by the timer to signal an aborted MAP session.
        /// </remarks>
        private TimeoutTimer _timeoutTimer;

        /// <summary>
        /// Sync event
        /// </summary>
        /// <remarks>
        /// Used to synchronize threads.
        /// </remarks>
        private AutoResetEvent _finishEvent;

        /// <summary>
        /// Protocol layer
        /// </summary>
        /// <remarks>
        /// J1939 protocol layer used to tx and recieve mesages
        /// to and from the vehicle.
        /// </remarks>
        private readonly J1939MAPProtocolLayer _protocolLayer;

        /// <summary>
        /// Queue
        /// </summary>
        /// <remarks>
        /// Queue containing messages received from the vehicle.
        /// </remarks>
        private readonly BlockingCollection<IProtocolPacket> _queue;

        /// <summary>
        /// Retry Count.
        /// </summary>
        /// <remarks>
        /// Counter for number of times a request can be made.
        /// </remarks>
        private static int _retryCount;

        /// <summary>
        /// Waiting for DM15 --> unlock request .5s timeout.
        /// </summary>
        /// <remarks>
        /// Flag used to see if delay between request and return is expected.
        /// </remarks>
        private bool _isWaitingForDM15;

        /// <summary>
        /// waiting for DM16 proceed --> byte0ffh timeout 1.250s
        /// </summary>
        /// <remarks>
        /// Flag used to see if delay between proceed and return is expected.
        /// </remarks>
        private bool _isWaitingForDM16;

        /// <summary>
        /// Error message.
        /// </summary>
        /// <remarks>
        /// Last saved error message
        /// </remarks>
        private string _error;

        /// <summary>
        /// waiting for ECU to execute what ever command we just sent to it
        /// </summary>
        /// <remarks>
        /// May no longer be used since timing in CAN is much faster. 
        /// If tx DM16 before echo back then we abort 
        /// </remarks>
        private bool _isWaitingForDM16Tx;

        /// <summary>
        /// status of weather a dm16 has been sent but not received yet
        /// </summary>
        private bool _DM16WasSent;

        private bool _DM15WasRecievedEarly;

        private object _myDM15;

        private object _myDM16;
        
        private int _timerDuration;

        private bool _DM16WasReceivedEarly;

        #endregion Private fields

        #region Constants

        /// <summary>
        /// Timer allowed by user to wait for command
        /// </summary>
        /// <remarks>
        /// If messages do not happen quickly, we have a problem....
        /// </remarks>
        private const int WaitForMATimeout = 500;

        private const int DM15TimeoutMsBootLoad = 750;

        const bool EnableOutOfOrderWrites = false;

        #endregion Constants

        #region Constructor

        /// <summary>
        /// J1939 stack handler.
        /// </summary>
        /// <param name="protocolLayer">Protocol Layer from the parent</param>
        /// <param name="queue">Tx Queue of this Protocol Layer</param>
        /// <remarks>
        /// J1939 references the parent protocol layer, a queue to add
        /// messages to the vehicle.
        /// </remarks>
        public J1939MAPProtocolStackHandler(J1939MAPProtocolLayer protocolLayer, BlockingCollection<IProtocolPacket> queue)
        {
            _protocolLayer = protocolLayer;
            _queue = queue;
        }

        #endregion Constructor

        #region Recieve and Transmit

        /// <summary>
        /// Handle Receive
        /// </summary>
        /// <param name="packet">Packet received from vehicle.</param>
        /// <remarks>
        /// No fanctional change here, but can be used to verify
        /// things that are received from the vehicle.
        /// </remarks>
        public void HandleReceive(IProtocolPacket packet)
        {
            if (packet.MessageBody is J1939RxMsgType)
            {
                Log.Debug("MAP Rx: {0}", packet);
                var rxMsg = (J1939RxMsgType)packet.MessageBody;
                if (IsDm15ForMe(rxMsg) || IsDM16ForMe(rxMsg) || IsDM16FromMe(rxMsg))
                {
                    ProcessDM15OrDM16(rxMsg);
                }
                else
                {
                    Log.Debug("Message not MAP: {0}", packet);
                    _protocolLayer.UpperLayer.ReceiveQueue.Add(packet);
                }
            }
            else
            {
                _error = packet.ErrorString;
                var status = packet.Status.ToString();
                Log.Error("Error Packet received. status: {0} errorText: {1}", status, _error);

                // An error packet stops the session timer, so no timeout retry follows it.
                AbortTimer();
                _protocolLayer.UpperLayer.ReceiveQueue.Add(packet);
            }
        }

        /// <summary>
        /// Transmit Data
        /// </summary>
        /// <param name="packet">protocol packet to be tranmitted</param>
        /// <remarks>
        /// protocol points to the Lower Layers Transmit, where
        /// the packet type determines what medium the protoco
        /// will be transmitted. CAN, VPDU, etc.
        /// </remarks>
        public void Transmit(IProtocolPacket packet)
        {
            _error = "";
            // The addresses and session come from each outgoing packet. Init then resets the flags
            // and retries before the first DM14 goes out.
            _deviceId = (byte)packet.TargetAddress;
            _toolId = packet.SourceAddress;
            _mapSession = (MAPSession)packet.MessageBody;
            Init();
            SendMARequest();
        }

        #endregion Recieve and Transmit

        #region Init and Done
        /// <summary>
        /// The init.
        /// </summary>
        private void Init()
        {
            _mapSession.State = MAPState.Init;
            _timeoutTimer = new TimeoutTimer();
            _timeoutTimer.TimerExpired += TimeoutTimerTimerExpired;
            TimerCallback timerDelegate = _timeoutTimer.CheckStatus;
            // Created disarmed with due time -1. StartTimer arms it one-shot, and on expiry the
            // retry logic runs on a thread-pool thread.
            _stateTimer = new Timer(timerDelegate, null, -1, -1);
            _finishEvent = new AutoResetEvent(false);
            _isWaitingForDM15 = false;
            _isWaitingForDM16 = false;
            _isWaitingForDM16Tx = false;
            _DM16WasSent = false;
            _DM15WasRecievedEarly = false;
            _DM16WasReceivedEarly = false;
            _myDM15 = null;
            // Allows two resends after the first attempt. The field is static, so every handler
            // instance shares the count.
            _retryCount = 2;
        }

        /// <summary>
        /// Done with MAP.
        /// </summary>
        /// <param name="errorText">The error text.</param>
        private void Done(string errorText)
        {
            _mapSession.State = MAPState.Done;
            if (!string.IsNullOrEmpty(errorText))
            {
                _mapSession.ErrorInformation = errorText;
                // Any non-empty error text is reported as Timeout, whatever the actual cause.
                _mapSession.Status = MAPStatus.Timeout;
                Log.Error(errorText);
            }

            _protocolLayer.UpperLayer.ReceiveQueue.Add(new ProtocolPacket(_mapSession));
        }

        /// <summary>
        /// The start timer.
        /// </summary>
        private void StartTimer(int duration)
        {
            if (_stateTimer != null)
            {
                _stateTimer.Change(duration, -1);
            }
        }

        /// <summary>
        /// The abort timer.
        /// </summary>
        private void AbortTimer()
        {
            if (_stateTimer != null)
            {
                _stateTimer.Change(-1, -1);
            }
        }

        /// <summary>
        /// Timeout handler
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TimeoutTimerTimerExpired(object sender, TimeoutTimerEventArgs e)
        {
            Log.Error("MAP Session Timed Out.  Last State: {0}", _mapSession.State.ToString());
            _mapSession.Status = MAPStatus.OperationFailed;
            // After a timeout the request is resent from the start, with DM14 and seed/key. It
            // only ends in Done once retries are used up.
            if (_retryCount > 0)
            {
                AbortTimer();
                _isWaitingForDM15 = false;
                _isWaitingForDM16 = false;
                Thread.Sleep(150);
                _retryCount--;
                SendMARequest();
            }
            else
            {
                var errorText = "MAP retries used up. " + _error;
                Log.Error(errorText);
                Done(errorText);
            }
        }

        #endregion

        #region Process DM15

        private void ProcessDM15Msg(J1939RxMsgType rxMsg)
        {
            MAResponseUnbundle(rxMsg);
            // A Proceed status with a seed of 0xFFFF means the device is
            // already unlocked; any other seed has to be answered with a computed key.
            if (_mapSession.Status == MAPStatus.Proceed && _mapSession.SeedKey == 0xffff)
            {
                DM15ProcessUnlockedProceed();
            }
            else if (_mapSession.Status == MAPStatus.Proceed && _mapSession.SeedKey != 0xffff)
            {
                DM15ProcessLockedProceed();
            }
            else if (_mapSession.Status == MAPStatus.Busy)
            {
                if (_mapSession.Error == MAPError.DeviceLocked && _mapSession.Command == MAPCommand.Read && _retryCount > 0)
                {
                    DM15ProcessUnlockedProceed();
                }
                else if (_mapSession.Error == MAPError.DeviceAlreadyLock && _mapSession.Command == MAPCommand.Write && _retryCount > 0)
                {
                    DM15ProcessUnlockedProceed();
                }
                else if (_mapSession.Error == MAPError.UnlockedPRoceedOnCheckSumDFail && _mapSession.Command == MAPCommand.Read && _retryCount > 0)
                {
                    // Waits longer than the 1250 ms DM16 window so a late DM16 from the previous
                    // attempt cannot be taken as the reply to the retry.
                    Thread.Sleep(1300);  // get out of sync...
                    _retryCount--;
                    SendMARequest();
                }
                else
                {
                    if (_retryCount > 0)
                    {
                        Thread.Sleep(150);
                        _retryCount--;
                        SendMARequest(); // try again...
                    }
                    else
                    {
                        Done("Busy: " + _mapSession.Error);
                    }
                }
            }
            else if (_mapSession.Status == MAPStatus.OperationFailed)
            {
                if (_retryCount > 0)
                {
                    Thread.Sleep(100);
                    _retryCount--;
                    SendMARequest(); // try again...
                }
                else
                {
                    Done("OperationFailed: " + _mapSession.Error);
                }
            }
            else if (_mapSession.Status == MAPStatus.OperationCompleted)
            {
                Done("");
            }
            else
            {
                Done("Unhandled Response.");
            }
        }

        /// <summary>
        /// The dm 15 process locked proceed.
        /// </summary>
        private void DM15ProcessLockedProceed()
        {
            // XOR the seed, swap bytes 
            var seedKey = _mapSession.SeedKey ^ 0x9753;
            // Swaps the two bytes of the XORed value; for example 0x1234 becomes 0x3412. Only the
            // low 16 bits survive because SeedKey is a ushort.
            seedKey = (seedKey & 0xff00) >> 8 | (seedKey & 0xff) << 8;
            _mapSession.SeedKey = (ushort)seedKey;
            _mapSession.State = MAPState.Proceed;
            SendMARequest();
        }

        /// <summary>
        /// The dm 15 process unlocked proceed.
        /// </summary>
        private void DM15ProcessUnlockedProceed()
        {
            if (_mapSession.Command == MAPCommand.Read)
            {
                _mapSession.State = MAPState.Read;
                // Read: the ECU is expected to send a DM16 with the data within 1250 ms.
                StartTimer(1250); // give ECM a chance to read data
                _isWaitingForDM16 = true;
            }
            else if (_mapSession.Command == MAPCommand.Write)
            {
                _mapSession.State = MAPState.Proceed;
                SendDM16();
            }
            else if (_mapSession.Command == MAPCommand.BootLoad)
            {
                Done("");
            }
            else if (_mapSession.Command == MAPCommand.UnMapJobWrite)
            {
                Done("");
            }
            else if (_mapSession.Command == MAPCommand.Configure)
            {
                _mapSession.State = MAPState.Proceed;
                StartTimer(1250);
                _isWaitingForDM15 = true;
            }
            else
            {
                Done("Unhandled Command.");
            }
        }

        /// <summary>
        /// The send dm 11 request.
        /// </summary>
        private void SendDM11()
        {
            var txMsg = DM11.GenerateDM11Request(_deviceId, _toolId);
            BuildPacketAndTx(txMsg);
            StartTimer(1200); // wait 1.2 seconds before timeout
            _isWaitingForDM15 = true;
        }

        #endregion

        #region Process DM16
        /// <summary>
        /// The dm 16 handle.
        /// </summary>
        /// <param name="rxMsg">
        /// The rx msg.
        /// </param>
        private void ProcessDM16Msg(J1939RxMsgType rxMsg)
        {
            // only accept DM16 if we were expecting one...
            if (_mapSession.State == MAPState.Read)
            {
                // Byte 0 of a DM16 is its count byte; the data follows it.
                _mapSession.Data = rxMsg.MsgData.Skip(1).ToArray();
                _mapSession.State = MAPState.Proceed;
                // After the data arrives, a closing DM15 is expected within the normal 500 ms.
                StartTimer(WaitForMATimeout);
                _isWaitingForDM15 = true;
            }
            else
            {
                Log.Error("Received DM16 out of sync.");
                Done("Received DM16 out of sync.");
            }
        }

        /// <summary>
        /// The send dm 16.
        /// </summary>
        private void SendDM16()
        {
            var txMsg = DM16Bundle(_mapSession);
            _isWaitingForDM16Tx = false;
            _isWaitingForDM15 = true;
            BuildPacketAndTx(txMsg);
            StartTimer(1200); // wait 1.2 seconds before timeout
        }

        /// <summary>
        /// The dm 16 bundle.
        /// </summary>
        /// <param name="currentSession"> The current session. </param>
        /// <returns> The DM16 J1939 Txmessage </returns>
        private J1939TxMsgType DM16Bundle(MAPSession currentSession) {
            var data = new byte[currentSession.Data.Length+1];
            // The first byte holds the count for payloads under 8 bytes and 0xFF for anything
            // longer. Data must not be null.
            var number = (currentSession.Data.Length < 8) ? Convert.ToByte(currentSession.Data.Length) : 0xff;
            Array.Copy(currentSession.Data, 0, data, 1, currentSession.Data.Length);
            data[0] = Convert.ToByte(number);
            return new J1939TxMsgType(0, 0xD700, 6, _deviceId, _toolId, data);
        }

        #endregion DM16

        #region Process Main

        /// <summary>
        /// The send ma request.
        /// </summary>
        private void SendMARequest()
        {
            var txMsg = DM14Bundle(_mapSession);
            var timeout = WaitForMATimeout;
            if (_mapSession.Command == MAPCommand.BootLoad)
            {
                // The boot-loader trigger gets 750 ms for its DM15 instead of 500 ms.
                timeout = DM15TimeoutMsBootLoad;
            }
            BuildPacketAndTx(txMsg);
            StartTimer(timeout); // wait .5 seconds for response before sending unlock
            _isWaitingForDM15 = true;
        }

        private void BuildPacketAndTx(J1939TxMsgType txMsg)
        {
            Log.Debug("Tx Message: {0}", txMsg);
            var packet = new ProtocolPacket(txMsg)
            {
                ClearRxBufferBeforeSend = true
            };
            packet.SetSourceId(_toolId);
            packet.SetTargetId(_deviceId);
            _protocolLayer.LowerLayer.Transmit(packet);
        }

        /// <summary>
        /// DM14 DataBuilder
        /// </summary>
        /// <param name="currentSession"></param>
        /// <returns></returns>
        /// <remarks>
        /// There are two seperate messages required for DM16, for requester
        /// and responder.  This builds both of them.  Since most edit command in
        /// EOL have the ability to set the
        /// time out value used by the MAP protocol, there are update functions
        /// for each message used as well.  
        /// </remarks>
        private J1939TxMsgType DM14Bundle(MAPSession currentSession)
        {
            var data = new byte[8];
            var spacialAddress = currentSession.IsSpacialAddress;

            byte spaceStatus = 0;

            if(currentSession.Command == MAPCommand.OperationCompleted)
            {
                currentSession.SeedKey = 0xff;
            }

            // The 11-bit length is split: the low 8 bits go in byte 0 and bits 8 to 10 go in the
            // top of byte 1. Length 0x123 gives 0x23 in byte 0 and 0x20 in byte 1.
            data[0] = Convert.ToByte((currentSession.DataLength) & 0xff);    // (LSB) Length of memory to access.
            data[1] = Convert.ToByte((currentSession.DataLength & 0x700) >> 3);    //           (MSB)
            // The 3-bit command code takes bits 1 to 3 of byte 1, below the length bits. Bit 0 is
            // always set and bit 4 marks a spatial address.
            data[1] |= Convert.ToByte((MAPCommandExtensions.ToValueByte(currentSession.Command) & 0x7) << 1);
            if (spacialAddress)
            {
                spaceStatus = 0x10;
            }
            else
            {
                // For a non-spatial address, bits 24 to 31 of the pointer move into
                // PointerExtSpace and are removed from PointerObject. This changes the session, so
                // the address is taken back from both, and building the request twice gives the
                // same bytes.
                var fullAddress = currentSession.PointerObject | ((uint)currentSession.PointerExtSpace << 24);
                currentSession.PointerObject = fullAddress & 0xffffff;
                currentSession.PointerExtSpace = Convert.ToByte(fullAddress >> 24);
            }
            data[1] |= (byte)(spaceStatus | 0x1);

            data[2] = (byte)(currentSession.PointerObject & 0xff);
            data[3] = (byte)((currentSession.PointerObject & 0xff00) >> 8);
            data[4] = (byte)((currentSession.PointerObject & 0xff0000) >> 16); // Ecu specific this is bits 16-23 of 32 bit address.
            data[5] = currentSession.PointerExtSpace; // Ecu specific this is bits 24-31 of 32 bit address.
            data[6] = Convert.ToByte((currentSession.SeedKey) & 0xff);
            data[7] = Convert.ToByte((currentSession.SeedKey & 0xff00) >> 8);

            return new J1939TxMsgType(0, 0xD900, 6, _deviceId, _toolId, data);
        }

        #endregion Process Main

        #region Utilities

        /// <summary>
        /// Process DM15 and/or DM16
        /// </summary>
        /// <param name="rxMsg">
        /// The rx msg.
        /// </param>
        private void ProcessDM15OrDM16(J1939RxMsgType rxMsg)
        {
            // The order of these branches matters. The DM15 handling comes first, and the
            // early-arrival flags let a DM15 or DM16 that beat its echo or predecessor be replayed
            // later.
            if (IsDm15ForMe(rxMsg) && _isWaitingForDM15)
            {
                // check for DM16 sent first...
                if (_isWaitingForDM16Tx)
                {
                    if (_DM16WasSent)
                    {
                        // now we can process the DM15 response
                        AbortTimer();
                        _isWaitingForDM15 = false;
                        ProcessDM15Msg(rxMsg);
                    }
                    else
                    {
                        // there are situations in CAN that the DM15 came back so fast that we need to queue it up...
                        AbortTimer();
                        // Stores the DM15 that arrived before our own DM16 echo. It is processed
                        // once the echo shows up in the IsDM16FromMe branch.
                        _myDM15 = rxMsg;
                        _DM15WasRecievedEarly = true;
                    }
                }
                else
                {
                    /* check to see if we're out of sync... this happens when the ECU doesn't wait
                     * for a DM16 before sending a DM15 */
                    if (_DM16WasReceivedEarly)
                    {
                        // Fix out of sync
                        AbortTimer();
                        _isWaitingForDM15 = false;
                        _DM16WasReceivedEarly = false;
                        ProcessDM15Msg(rxMsg);
                        // Reset session, it being out of sync just messed us up pretty bad
                        AbortTimer();
                        // Replays the DM16 that arrived before its DM15. It is only accepted if
                        // ProcessDM15Msg has left the state at Read.
                        ProcessDM16Msg((J1939RxMsgType)_myDM16);
                    }
                    else
                    {
                        AbortTimer();
                        _isWaitingForDM15 = false;
                        ProcessDM15Msg(rxMsg);
                    }
                }
            }
            else if (IsDM16FromMe(rxMsg) && _isWaitingForDM16Tx)
            {
                AbortTimer();
                _DM16WasSent = true;
                if (_DM15WasRecievedEarly)
                {
                    _isWaitingForDM15 = false;
                    ProcessDM15Msg((J1939RxMsgType)_myDM15); // process early message
                }
                else
                {
                    _isWaitingForDM16Tx = false;
                    // Once our DM16 has been echoed, the ECU has 250 ms to send its DM15.
                    StartTimer(250); // if we do not receive a response in 250ms then abort
                }
            }
            else if (IsDM16ForMe(rxMsg) && _isWaitingForDM16)
            {
                AbortTimer();
                Log.Debug("process DM16: {0}", _mapSession.Command);
                _isWaitingForDM16 = false;
                ProcessDM16Msg(rxMsg);
            }
            else if ((IsDm15ForMe(rxMsg) && _isWaitingForDM16) || (IsDM16ForMe(rxMsg) && _isWaitingForDM15))
            {
                Log.Error("Message receieved out of sync.  PGN:{0}", rxMsg.MsgPgn.ToString("X4"));
                if (IsDM16ForMe(rxMsg) && _isWaitingForDM15)
                {
                    Log.Debug("DM16 received before DM15 proceed during read.");
                    AbortTimer();
                    _myDM16 = rxMsg;
                    _DM16WasReceivedEarly = true;
                }
            }
        }

        /// <summary>
        /// Boolean to determine if a message is a DM14 response.
        /// </summary>
        /// <param name="rxMsg">
        /// The rx msg.
        /// </param>
        /// <returns>
        /// The is DM15 for me.
        /// </returns>
        private bool IsDm15ForMe(J1939RxMsgType rxMsg)
        {
            var retVal = false;
            if (rxMsg != null)
            {
                // Accepts only a DM15 sent from the device to the tool, so traffic from other
                // nodes passes up the stack instead.
                if (rxMsg.MsgPgn == 0xD800 && rxMsg.MsgDestination == _toolId && rxMsg.MsgSource == _deviceId)
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// The is dm 16 from me.
        /// </summary>
        /// <param name="rxMsg">
        /// The rx msg.
        /// </param>
        /// <returns>
        /// The is dm 16 from me.
        /// </returns>
        private bool IsDM16FromMe(J1939RxMsgType rxMsg)
        {
            var retVal = false;
            if (rxMsg != null)
            {
                // Matches the echo of our own transmitted DM16 by PGN alone. The addresses in the
                // low byte are ignored.
                if (rxMsg.IsEcho && (rxMsg.MsgPgn & 0xFF00) == 0xD700)
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// The is dm 16 for me.
        /// </summary>
        /// <param name="rxMsg">
        /// The rx msg.
        /// </param>
        /// <returns>
        /// The is dm 16 for me.
        /// </returns>
        private bool IsDM16ForMe(J1939RxMsgType rxMsg)
        {
            var retVal = false;
            if (rxMsg != null)
            {
                if (rxMsg.MsgPgn == 0xD700 && rxMsg.MsgDestination == _toolId && rxMsg.MsgSource == _deviceId)
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Break apart the received DM15 message and parse out necessary items.
        /// parsing a DM15.
        /// </summary>
        /// <param name="rxData">Data package to be parsed.</param>
        private void MAResponseUnbundle(J1939RxMsgType rxData)
        {
            // Status sits in bits 1 to 3 of byte 1, so (0x0B & 0xE) >> 1 gives 5.
            _mapSession.Status = (MAPStatus)((rxData.MsgData[1] & 0xE) >> 1);
            // The error code is 24 bits little-endian across bytes 2 to 4. Any value not defined
            // in MAPError is reported as NACK instead of being cast through.
            uint tmpErrorStatus = (uint)(rxData.MsgData[2] | (rxData.MsgData[3] << 8) | (rxData.MsgData[4] << 16));
            try
            {
                var isValid = Enum.IsDefined(typeof(MAPError), (int)tmpErrorStatus);
                _mapSession.Error = isValid ? (MAPError)tmpErrorStatus : MAPError.NACK;
            }
            catch (Exception)
            {
                _mapSession.Error = MAPError.NACK;
            }
            // The seed or key comes in little-endian in bytes 6 and 7. 0xFFFF from the ECU means
            // no key is needed, and ProcessDM15Msg takes the unlocked path.
            _mapSession.SeedKey = (ushort)((rxData.MsgData[7] << 8) | rxData.MsgData[6]);
        }

        #endregion Utilities

        public void Dispose()
        {
            if (_stateTimer != null) _stateTimer.Dispose();
            if (_finishEvent != null) _finishEvent.Dispose();
        }
    }
}
