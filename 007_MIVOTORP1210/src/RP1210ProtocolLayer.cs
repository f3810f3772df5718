/*
 * Drives a J1939 link through an RP1210 adapter wrapper. The constructor records the session
 * settings. Initialize connects, optionally waits for bus speed detection, claims the tool
 * address, sets the block timeout and echo, filters to the target and starts a receiver thread.
 * That thread and every public adapter call share one static lock, so only one adapter call runs
 * at a time. Received messages, fatal read errors, transmit errors and completion packets all go
 * into the upper layer's ReceiveQueue. Close stops the receiver and disconnects, and Dispose calls
 * Close before releasing the adapter, event and timer.
 */
namespace MIVOTO.RP1210
{
    using System;
    using System.Linq;
    using System.Threading;

    using MIVOTO.Core;
    using MIVOTO.Core.Data;
    using MIVOTO.Core.Data.J1939;

    using MIVOTO.RP1210.API;
    using MIVOTO.RP1210.Contracts.Messages;

    using NLog;

    using ThreadPriority = System.Threading.ThreadPriority;

    public class RP1210ProtocolLayer : ProtocolLayer, IPhysicalLayer
    {
        /// <summary>
        /// Milliseconds used twice: as the limit for auto-baud detection in Initialize, and as how
        /// long Close waits for the receiver thread to end before aborting it.
        /// </summary>
        private const int ThreadStopTimeout = 5000;

        private RP1210_Session _currentSession;

        /// <summary>
        /// One-shot timer whose callback sets _hasTimedOut; SetTimer arms it, AbortTimer disarms
        /// it, and Initialize polls the flag while detecting the bus speed.
        /// </summary>
        private Timer _oneShot;
        private bool _hasTimedOut;

        private bool _doProtectAddress;

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private Thread _receiverThread;

        /// <summary>
        /// Set by the receiver thread as its first action; StartReceiver waits on it to know the
        /// thread is running. A new one is created on every Initialize.
        /// </summary>
        private ManualResetEvent _receiverEvent;

        /// <summary>
        /// Static, so shared by all instances; it serializes receive, transmit, filter and flush
        /// calls into the adapter.
        /// </summary>
        private static readonly object ReceiverLock = new object();

        private IRP1210Net _rp1210API;

        private bool _doFilterTargetSource;
        private RP1210IniInfoType _rp1210Info;
        /// <summary>
        /// Latched true by Transmit when a send reports HardwareNotResponding; after that every
        /// Transmit posts an error packet without touching the adapter until Initialize resets it.
        /// </summary>
        private bool _hardwareNotResponding;

        private const uint MIVOTOExtNamePGN = 65450;

        /// <summary>
        /// When false the receiver uses the non-blocking read and sleeps 1 ms between polls.
        /// </summary>
        private readonly bool _rxIsBlocking;

        /// <summary>
        /// Static and volatile: the receiver loop reads it on each pass, Close sets it and
        /// Initialize clears it, and because it is static every instance's receiver sees the same
        /// value.
        /// </summary>
        private static volatile bool _threadStopRequested;
        private bool _isInitialized;
        private readonly short _deviceId;
        private readonly bool _isAutoBaud;

        /// <summary>
        /// Auto-baud is chosen when the connection string contains "auto" in any letter case.
        /// </summary>
        public RP1210ProtocolLayer(byte toolId, byte targetId, IRP1210Net rp1210Net, RP1210Preference preference)
        {
            _deviceId = preference.DeviceId;
            _isAutoBaud = preference.ConnectionString.ToLower().Contains("auto");            
            Setup(toolId, targetId, rp1210Net);            
        }

        /// <summary>
        /// The finalizer passes false, so only Close runs and managed members are left alone.
        /// </summary>
        ~RP1210ProtocolLayer()
        {
            Dispose(false);
        }

        public IRP1210Net RP1210API
        {
            get
            {
                return _rp1210API;
            }
        }

        /// <summary>
        /// An address of 0xff on either side turns the matching feature off. A tool id of 0xff
        /// skips address protection, and a target of 0xff skips source filtering and stores 0xA3 as
        /// the session device id.
        /// </summary>
        private void Setup(byte toolId, byte targetId, IRP1210Net rp1210Net)
        {
            _currentSession = new RP1210_Session
            {
                ToolId = toolId,
                DeviceId = targetId != 0xff ? targetId : (byte)0xA3,
                IsEchoEnabled = true,
                
            };

            _rp1210API = rp1210Net;
            _rp1210Info = new RP1210IniInfoType();

            _doProtectAddress = toolId != 0xff;
            _doFilterTargetSource = targetId != 0xFF;

            _oneShot = new Timer(Timeout);
        }

        private void Timeout(object state)
        {
            _hasTimedOut = true;
        }

        /// <summary>
        /// Runs on the receiver thread until a stop request, a client disconnect, a fatal status or
        /// an exception. Each pass holds ReceiverLock for exactly one read, so it never overlaps
        /// other adapter calls. In non-blocking mode it then sleeps 1 ms outside the lock, which
        /// lets waiting callers take the lock.
        /// </summary>
        public void ReceiveThread()
        {
            _receiverEvent.Set();
            var isUnrecoverable = false;
            var packetToAdd = new ProtocolPacket(null);

            try
            {
                while (true)
                {
                    if (_threadStopRequested)
                    {
                        break;
                    }

                    lock (ReceiverLock)
                    {
                        var rp1210NetReturn = _rxIsBlocking ? this._rp1210API.J1939MsgRx() : this._rp1210API.J1939MsgRxNonBlocking();

                        if (rp1210NetReturn.Status == RPStatus.ClientDisconnected)
                        {
                            break;
                        }

                        // A message counts as read only when the status is Ok and the return code
                        // is non-zero. Ok with a zero code falls into the else branch and becomes
                        // an error packet that is never queued.
                        if (rp1210NetReturn.Status == RPStatus.Ok && rp1210NetReturn.ReturnCode != 0)
                        {
                            var rx = rp1210NetReturn.RxMessage;

                            packetToAdd = new ProtocolPacket(rx) { Status = ProtocolPacketStatus.Ok };
                            UpperLayer.ReceiveQueue.Add(packetToAdd);
                        }
                        else
                        {
                            packetToAdd = new ProtocolPacket(rp1210NetReturn)
                            {
                                Status = ProtocolPacketStatus.Error,
                                ErrorString = rp1210NetReturn.ErrorString
                            };

                            // Only these two statuses end the loop. The packet built above is then
                            // posted once by the finally block, so the upper layer learns why
                            // receiving stopped; other errors are dropped and reading continues.
                            if (rp1210NetReturn.Status == RPStatus.HardwareNotResponding ||
                                rp1210NetReturn.Status == RPStatus.DllNotInitialized)
                            {
                                isUnrecoverable = true;
                                Log.Error("{0} {1}",
                                    rp1210NetReturn.Status.ToString(),
                                    rp1210NetReturn.ErrorString);
                                break;
                            }

                            // A full receive queue is flushed so reading can go on.
                            if (rp1210NetReturn.Status == RPStatus.RxQueueFull)
                            {
                                this._rp1210API.FlushRxTxBuffer();
                            }
                        }
                    }

                    if (!_rxIsBlocking)
                    {
                        Thread.Sleep(1);
                    }
                }

                Log.Debug("Receive Thread Stopped");
            }
            catch (ThreadAbortException ex)
            {
                Log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            finally
            {
                // Posts only a fatal error packet; a normal stop, a disconnect or a caught
                // exception adds nothing to the queue.
                if (UpperLayer != null && isUnrecoverable)
                    UpperLayer.ReceiveQueue.Add(packetToAdd);
            }
        }

        /// <summary>
        /// Holds ReceiverLock for the whole send, so no read runs between the optional buffer clear
        /// and the transmit. Failures are reported by adding an error packet to the upper layer's
        /// queue rather than by throwing. The exceptions are a TimeoutException whose message
        /// contains "210", which is ignored, and a MessageBody that is not a J1939TxMsgType, whose
        /// InvalidCastException is not caught here.
        /// </summary>
        public override void Transmit(IProtocolPacket txPacket)
        {
            lock (ReceiverLock)
            {
                if (_rp1210API == null) return;
                try
                {
                    if (_hardwareNotResponding)
                    {
                        this.UpperLayer.ReceiveQueue.Add(new ProtocolPacket(null)
                        {
                            ErrorString = "Hardware Disabled.",
                            Status = ProtocolPacketStatus.Error
                        });
                        return;
                    }

                    // Clearing and flushing first drops messages already waiting, so older traffic
                    // is not read after this send.
                    if (txPacket.ClearRxBufferBeforeSend)
                    {
                        if (this._rp1210API != null)
                        {
                            this._rp1210API.ClearRxBuffer();
                            this._rp1210API.FlushRxTxBuffer();
                        }
                    }

                    var tx = (J1939TxMsgType)txPacket.MessageBody;

                    if (this._rp1210API != null)
                    {
                        var result = this.J1939MsgTx(tx);

                        // Any non-zero status counts as failure; only HardwareNotResponding
                        // latches the flag that blocks later sends.
                        if (result.Status != RPStatus.Ok)
                        {
                            Log.Error(result.Status.ToString() + " "
                                      + result.ErrorString);

                            if (result.Status == RPStatus.HardwareNotResponding)
                            {
                                _hardwareNotResponding = true;
                            }

                            UpperLayer.ReceiveQueue.Add(new ProtocolPacket(null)
                            {
                                ErrorString = result.ErrorString,
                                Status = ProtocolPacketStatus.Error
                            });
                        }
                    }

                    // When no reply is expected, an empty packet with a null body is queued. This
                    // also happens after a failed send, so the queue then receives the error
                    // packet followed by the empty one.
                    if (!txPacket.WaitForMessageResponse)
                    {
                        UpperLayer?.ReceiveQueue.Add(new ProtocolPacket(null));
                    }
                }
                catch (TimeoutException ex)
                {
                    if (!ex.Message.Contains("210"))
                    {
                        UpperLayer.ReceiveQueue.Add(new ProtocolPacket(null)
                        {
                            ErrorString = ex.Message,
                            Status = ProtocolPacketStatus.Error
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Pass-through that takes no lock of its own; Transmit calls it while already holding
        /// ReceiverLock.
        /// </summary>
        public RP1210NetReturn J1939MsgTx(J1939TxMsgType txMsg)
        {
            return this._rp1210API.J1939MsgTx(txMsg);
        }

        /// <summary>
        /// Close runs on both paths. The adapter, event and timer are released only when called
        /// with true, and the adapter field is set to null so later Transmit calls return at once.
        /// </summary>
        protected override void Dispose(bool isSafeToDisposeManagedCode)
        {
            Close();

            if (!isSafeToDisposeManagedCode)
                return;

            if (_receiverEvent != null)
            {
                _receiverEvent.Dispose();
                _receiverEvent = null;
            }

            if (_rp1210API != null)
            {
                _rp1210API.Dispose();
                _rp1210API = null;
            }

            _oneShot.Dispose();
            _rp1210Info = null;

            Log.Debug("Disposed of _rp1210API.");
        }

        /// <summary>
        /// Does nothing if the layer is already initialized. _isInitialized is set only after every
        /// step succeeds, so a thrown MIVOTODataLinkException leaves the layer uninitialized; Close
        /// then disconnects a client already connected, and Initialize can be called again.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized) return;
            _receiverThread = null;
            _threadStopRequested = false;
            _hardwareNotResponding = false;
            _receiverEvent = new ManualResetEvent(false);

            Log.Debug("Begin Init RP1210 Protocol Layer");

            // Client Connect
            var ccResponse = this._rp1210API.ClientConnect();
            if (ccResponse.Status == RPStatus.Ok)
            {
                // Polls the detected speed every 50 ms until it is not "0" or the adapter reports
                // the query as unsupported. With the 5000 ms timer that allows at most about 100
                // polls before the timeout error is thrown.
                if (this._isAutoBaud)
                {
                    this.SetTimer(ThreadStopTimeout);
                    while (!this._hasTimedOut)
                    {
                        Thread.Sleep(50);
                        var rpret = this._rp1210API.GetProtocolConnectionSpeed();
                        if (rpret.CommandDataReturn != "0" || rpret.Status == RPStatus.CommandNotSupported)
                        {
                            Log.Info("Init: Baud Rate Detected: {0}", rpret.CommandDataReturn);
                            this.AbortTimer();
                            break;
                        }
                    }

                    if (_hasTimedOut)
                    {
                        string errorString = $"Unable to detect CAN Baud Rate";
                        Log.Error(errorString);
                        throw new MIVOTODataLinkException(errorString, MIVOTODataLinkException.ExceptionReason.CommunicationError);
                    }
                }

                // A failure to protect the address is fatal, while the block timeout and echo
                // results below are only logged.
                if (_doProtectAddress)
                {
                    Log.Debug("Init: Protect Address");
                    // Protect Address
                    var rpret = this._rp1210API.ProtectJ1939Address(this._currentSession.ToolId);
                    if (rpret.Status != RPStatus.Ok)
                    {
                        Log.Error("Init: Error Protecting Address {0}", rpret.ErrorString);
                        throw new
                            MIVOTODataLinkException(rpret.ErrorString, MIVOTODataLinkException.ExceptionReason.CommunicationError);
                    }
                }

                Log.Debug("Init: SetBlockTimeout");

                // Set Block Timeout
                var blockTimeoutResponse = this._rp1210API.SetBlockTimeout(200);

                Log.Debug("Init: SetBlockTimeout status {0} {1} {2}", blockTimeoutResponse.ReturnCode, blockTimeoutResponse.Status, blockTimeoutResponse.ErrorString);

                Log.Debug("Init: EnableEcho");

                // Enable Echo
                var echoResponse = this._rp1210API.EnableEcho(this._currentSession.IsEchoEnabled);

                Log.Debug("Init: EnableEcho status {0} {1} {2}", echoResponse.ReturnCode, echoResponse.Status, echoResponse.ErrorString);

                // Filtering is done before the receiver starts, so the thread begins reading only
                // after the filter is set and the receive buffer cleared.
                if (_doFilterTargetSource)
                {
                    Log.Debug("Init: Filter Address, Target 0x{0}", this._currentSession.DeviceId.ToString("X2"));

                    // Filter on Target to Receive Response Only
                    FilterAddress(this._currentSession.DeviceId);
                }
                Log.Debug("Init: Start Receiver Thread");

                // Receive Thread
                StartReceiver();

                _isInitialized = true;
                Log.Debug("Init:  Complete");
            }
            else
            {
                // The device name is looked up by the preference's device id and is left blank
                // when there is no device list or no match.
                var errorString = "Error connecting to " + _rp1210Info.Name + " "
                                  + _rp1210Info.Devices?.FirstOrDefault(x => x.DeviceID == _deviceId)?.DeviceName
                                  + " (RP1210 Data Link Adapter). " + ccResponse.ErrorString;
                Log.Error(errorString);
                throw new MIVOTODataLinkException(errorString, MIVOTODataLinkException.ExceptionReason.CommunicationError);
            }
        }
        /// <summary>
        /// Throws if the new thread has not signalled _receiverEvent within 1000 ms.
        /// </summary>
        private void StartReceiver()
        {
            _receiverThread = new Thread(ReceiveThread) { Name = "RP1210Receiver", Priority = ThreadPriority.Normal };
            _receiverThread.Start();

            var threadStarted = _receiverEvent.WaitOne(1000);

            if (!threadStarted)
            {
                var error = "Receiver failed to start.";
                Log.Debug(error);
                throw new MIVOTODataLinkException(error, MIVOTODataLinkException.ExceptionReason.CommunicationError);
            }
        }

        /// <summary>
        /// Sets every adapter filter to pass, taking the lock so it does not overlap a read.
        /// </summary>
        public void ClearFilters()
        {
            lock (ReceiverLock)
            {
                _rp1210API.SetAllFilterStatesToPass();
            }
        }

        /// <summary>
        /// Allows two source addresses: first the tool's own address, whose result is not checked,
        /// then the given address, whose failure throws. The receive buffer is cleared afterwards,
        /// so messages accepted before the filter change are not read.
        /// </summary>
        public void FilterAddress(byte sourceAddress)
        {
            lock (ReceiverLock)
            {
                Log.Info("Filter on address " + sourceAddress);           
                this._rp1210API.SetMessageFilteringForJ1939SourceAddress(this._currentSession.ToolId);

                var filterResult = this._rp1210API.SetMessageFilteringForJ1939SourceAddress(sourceAddress);
                if (filterResult.Status != RPStatus.Ok)
                {
                    Log.Error(filterResult.ErrorString);
                    throw new
                        MIVOTODataLinkException(filterResult.ErrorString, MIVOTODataLinkException.ExceptionReason.CommunicationError);
                }

                this._rp1210API.ClearRxBuffer();
            }
        }

        /// <summary>
        /// Same pattern as FilterAddress for a single PGN: a failed filter throws, and success
        /// clears the receive buffer.
        /// </summary>
        public void FilterPGN(uint pgn)
        {
            lock (ReceiverLock)
            {
                Log.Info("Filter on pgn " + pgn.ToString("X"));
                var filterResult = this._rp1210API.SetMessageFilteringForJ1939PGN(pgn);
                if (filterResult.Status != RPStatus.Ok)
                {
                    Log.Error(filterResult.ErrorString);
                    throw new
                        MIVOTODataLinkException(filterResult.ErrorString, MIVOTODataLinkException.ExceptionReason.CommunicationError);
                }

                this._rp1210API.ClearRxBuffer();
            }
        }

        /// <summary>
        /// Sets every adapter filter to discard, under the same lock as reads.
        /// </summary>
        public void SetAllFilterStatesToDiscard()
        {
            lock (ReceiverLock)
            {
                this._rp1210API.SetAllFilterStatesToDiscard();
            }
        }

        /// <summary>
        /// Flushes both adapter buffers, under the same lock as reads.
        /// </summary>
        public void FlushBuffers()
        {
            lock (ReceiverLock)
            {
                this._rp1210API.FlushRxTxBuffer();
            }
        }

        /// <summary>
        /// Stops and disconnects only when the adapter is connected. A receiver thread, if one was
        /// created, gets 5000 ms to see the stop flag before it is aborted, and the client is
        /// disconnected only once that thread is no longer alive; _isInitialized is cleared in
        /// every case.
        /// </summary>
        public void Close()
        {
            if (this._rp1210API != null)
            {
                if (this._rp1210API.IsConnected)
                {
                    if (_receiverThread != null)
                    {
                        if (_receiverThread.IsAlive)
                        {
                            _threadStopRequested = true;

                            if (!_receiverThread.Join(ThreadStopTimeout))
                            {
                                Log.Debug("Aborting Receive Thread");
                                _receiverThread.Abort();
                            }
                        }

                        if (!_receiverThread.IsAlive)
                        {
                            Log.Debug("Disconnecting RP1210");
                            this._rp1210API.ClientDisconnect();
                        }
                    }
                    else
                    {
                        // Initialize failed after connecting, before the receiver started.
                        this._rp1210API.ClientDisconnect();
                    }
                }
            }
            _isInitialized = false;
        }

        /// <summary>
        /// Clears the flag and arms the one-shot to fire once after the given delay; a period of -1
        /// means it does not repeat.
        /// </summary>
        private void SetTimer(int timeInMilliseconds)
        {
            _hasTimedOut = false;
            _oneShot.Change(timeInMilliseconds, -1);
        }

        /// <summary>
        /// A due time of -1 disables the timer, so _hasTimedOut stays false after a successful
        /// detection.
        /// </summary>
        private void AbortTimer()
        {
            _oneShot.Change(-1, -1);
        }

    }
}
