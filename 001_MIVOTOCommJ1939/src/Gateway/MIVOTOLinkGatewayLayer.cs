/*
 * Carries requests from an upper protocol layer to a gateway over J1939 and turns the gateway's
 * replies back into packets for the upper layer. Transmit wraps the outgoing body in a
 * GatewayMessage, opens a session holding the payload parts, and sends the first part with a
 * 3-second reply timer. A long-running sink task reads the receive queue, filters replies by PGN,
 * addresses and sequence number, and hands them to ProcessResponse, which either sends the next
 * part or closes the session and queues a result upward. The timer callback closes the session on
 * expiry and queues a timeout packet; session state is shared by the sink task, the timer thread
 * and callers of Transmit.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.J1939;
using MIVOTO.Core.Data.Legacy;
using NLog;

namespace MIVOTO.Comm.J1939.Gateway
{
    /// <summary>
    /// Channel the gateway is told to use; GetAddressAndChannelFromOffset picks it from the
    /// hundreds part of a target address.
    /// </summary>
    public enum GatewayDataLink
    {
        MIVOTOLink1 = 1,
        MIVOTOLink2 = 2,
        MIVOTOLink1and2 = 3
    }
    public class MIVOTOLinkGatewayLayer : ProtocolLayer
    {
        /// <summary>
        /// Stamped on each request and expected on its replies; being a byte it runs 1, 2, ... 255
        /// and then wraps to 0.
        /// </summary>
        private byte _nextReceiveSeqNumber;
        static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set per request to the gateway target ID and the tool ID; replies must come from the
        /// former and be addressed to the latter.
        /// </summary>
        private byte _expectedSourceAddress;
        private byte _expectedDestinationAddress;
        private readonly byte _gatewayTargetId;
        private readonly byte _gatewayToolId;
        /// <summary>
        /// Current request state: payload parts, part index and collected reply data. Null until
        /// the first transmit, then replaced by a fresh instance whenever a session ends.
        /// </summary>
        private GatewaySession _gatewaySession;
        /// <summary>
        /// Taken from the last transmitted packet; when set, J1939 traffic addressed to the tool is
        /// forwarded upward while no session is active.
        /// </summary>
        private bool _passAllRx;
        /// <summary>
        /// Kept so an InvalidCommand reply with PriorRequestPending can resend exactly the message
        /// last put on the bus.
        /// </summary>
        private GatewayMessage _lastTransmitMsg;
        /// <summary>
        /// Set up in the constructor, so a timeout ends this instance's session; the flag it sets
        /// is static and shared by every instance of this layer.
        /// </summary>
        readonly Timer _waitTimer;
        private static bool _isTimedOut;


        public MIVOTOLinkGatewayLayer(byte gatewayTargetId, byte gatewayToolId)
        {
            _gatewayTargetId = gatewayTargetId;
            _gatewayToolId = gatewayToolId;
            // Created without a due time, so it stays idle until TransmitMessage arms it; its
            // callback runs on a thread-pool thread.
            _waitTimer = new Timer(TimerExpired);
            StartSink();
        }

        public void StartSink()
        {
            // Runs for the life of the queue on its own long-running task, so received packets are
            // handled one at a time and in order, but on a different thread from Transmit and the
            // timer.
            Task.Factory.StartNew(() =>
            {
                //continuously read messages off of the receive queue
                foreach (var packet in ReceiveQueue.GetConsumingEnumerable())
                {
                    if (packet.Status == ProtocolPacketStatus.Ok)
                    {
                        HandleReceivedPacket(packet);
                    }
                    else
                    {
                        // Packets with a non-Ok status are not parsed here and go to the upper
                        // layer unchanged.
                        UpperLayer?.ReceiveQueue.Add(packet);
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        public override void Transmit(IProtocolPacket txPacket)
        {
            _passAllRx = txPacket.LayerShouldPassAllRxThrough;
            HandleTransmitRequest(txPacket);
        }

        public void HandleTransmitRequest(IProtocolPacket txPacket)
        {
            // Incremented before anything else, so the first request of this instance uses
            // sequence 1.
            _nextReceiveSeqNumber++;
            GatewayDataLink localChannel = GatewayDataLink.MIVOTOLink1;
            // Target addresses encode the channel in their hundreds: 215 gives address 15 on
            // MIVOTOLink2, 342 gives 42 on both links, and 15 stays 15 on MIVOTOLink1.
            byte localTargetAddress = GetAddressAndChannelFromOffset(txPacket.TargetAddress, ref localChannel);
            _expectedSourceAddress = _gatewayTargetId;
            _expectedDestinationAddress = _gatewayToolId;
            GatewayCommand cmd = GatewayCommand.Request;
            GatewayMessage gwMsg = null;
            List<byte[]> sendData = new List<byte[]>();
            bool isBlockData = false;
            bool isLVMsg = false;
            gwMsg = txPacket.MessageBody as GatewayMessage;
            // A ready-made GatewayMessage is sent as is, only restamped with the new sequence; the
            // single one-byte part makes the session one part long, so no follow-up part is sent.
            if (gwMsg != null)
            {
                gwMsg.Sequence = _nextReceiveSeqNumber;
                sendData.Add(new byte[1]);
            }
            else
            {
                if (txPacket.MessageBody is TTLStyleReflashMessage)
                {
                    var flashMessage = txPacket.MessageBody as TTLStyleReflashMessage;
                    sendData = new List<byte[]>() { flashMessage.DataIn };
                }
                else if (txPacket.MessageBody is ComponentElinkBlockData)
                {
                    isBlockData = true;
                    ComponentElinkBlockData elinkData = txPacket.MessageBody as ComponentElinkBlockData;
                    if (elinkData != null)
                    {
                        // Block data may split into several parts; only the first goes out now and
                        // ProcessResponse sends the rest, one per reply.
                        sendData = elinkData.ToByteArray();
                    }
                }
                else if (txPacket.MessageBody is ELinkBootLoaderMessage)
                {
                    var blMessage = txPacket.MessageBody as ELinkBootLoaderMessage;
                    // Boot-loader messages use Send instead of Request when their command is the
                    // enum default or when both links are addressed.
                    if (blMessage.Command == default(ELinkBootLoaderCmd) || localChannel == GatewayDataLink.MIVOTOLink1and2)
                    {
                        cmd = GatewayCommand.Send;
                    }
                    sendData = new List<byte[]>() { blMessage.ToByteArray() };
                }
                else if (txPacket.MessageBody is LabVIEWMessageType)
                {
                    var lvMsg = txPacket.MessageBody as LabVIEWMessageType;
                    isLVMsg = true;
                    sendData = new List<byte[]>() { lvMsg.ToByteArray() };
                }
                else
                {
                    // Any other body must be a byte array; the cast throws InvalidCastException
                    // otherwise.
                    sendData = new List<byte[]>() { (byte[])txPacket.MessageBody };
                }
                // Only the first part goes into the message; sendData needs at least one element
                // or the indexing throws.
                gwMsg = new GatewayMessage { Command = cmd, Address = localTargetAddress, DataLink = localChannel, Sequence = _nextReceiveSeqNumber, Data = sendData[0] };
            }

            // Any earlier session is replaced outright, so a late reply to it no longer matches
            // the new sequence number and is logged as out of sequence.
            _gatewaySession = new GatewaySession()
            {
                SendData = sendData,
                IsSessionActive = true,
                GatewayMsg = gwMsg,
                IsBlockData = isBlockData,
                IsLVMsg = isLVMsg
        };
        Log.Debug("First Message of Session: {0}", gwMsg.Command);
        TransmitMessage(gwMsg);
        }

        /// <summary>
        /// Turns one reply, or null from the timer, into a result packet, then either sends the
        /// next payload part or ends the session and queues the result upward. Called from both the
        /// sink task and the timer callback.
        /// </summary>
        private void ProcessResponse(GatewayMessage gw)
        {
            IProtocolPacket returnPacket;
            var isSessionComplete = true;
            var retransmit = false;
            // The timer clears IsSessionActive before passing null, so gw is never read on that
            // path and the generic no-response packet is produced.
            if (_gatewaySession.IsSessionActive)
            {
                if (gw.Command == GatewayCommand.Seed || gw.Command == GatewayCommand.Key || gw.Command == GatewayCommand.Unlocked)
                {
                    returnPacket = new ProtocolPacket(gw);
                }
                else if (gw.Command == GatewayCommand.InvalidCommand)
                {
                    if (gw.Reason == GatewayReason.PriorRequestPending)
                    {
                        // The last message is resent, yet isSessionComplete stays true, so the
                        // error packet is still queued and the session reset below.
                        retransmit = true;
                    }
                    returnPacket = new ProtocolPacket(null) { ErrorString = gw.Reason.ToString(), Status = ProtocolPacketStatus.Error };

                }
                else if (gw.Command == GatewayCommand.NoResponse)
                {
                    // Waits 100 ms on the calling thread before reporting the item's timeout.
                    System.Threading.Thread.Sleep(100);
                    returnPacket = new ProtocolPacket(null) { ErrorString = "No response from item at address " + gw.Address.ToString() + " on Gateway.Seq:" + gw.Sequence.ToString(), Status = ProtocolPacketStatus.Timeout };
                }
                else
                {
                    if (gw.Command != GatewayCommand.NoResponse)
                    {
                        Log.Debug("Handle Gateway Message: {0}", gw.Command);

                        // Data replies keep the session open while parts remain to send, and block
                        // data stays open until its status is Error, or Success for the last part.
                        isSessionComplete = false;

                        // Reply data accumulates across parts, so block data is parsed from every
                        // reply so far, not just this one.
                        _gatewaySession.DataOut.Add(gw.Data);
                        if (_gatewaySession.IsBlockData)
                        {
                            returnPacket = new ProtocolPacket(ComponentElinkBlockData.Parse(_gatewaySession.DataOut));
                            var dataStatus = ComponentElinkBlockData.Parse(_gatewaySession.DataOut).Status;
                            // With three parts: SUCCESS after part 0 (1 < 3) keeps going, SUCCESS
                            // after part 2 (3 >= 3) completes, and FAILED completes at any part.
                            if ((dataStatus == ComponentElinkBlockData.ComponentCommandStatus.SUCCESS && _gatewaySession.Index + 1 >= _gatewaySession.SendData.Count) || dataStatus == ComponentElinkBlockData.ComponentCommandStatus.FAILED)
                            {
                                isSessionComplete = true;
                            }
                        }
                        else if (_gatewaySession.IsLVMsg)
                        {
                            returnPacket = new ProtocolPacket(LvUtilities.UnBundleMessage(gw.Data));
                        }
                        else
                        {
                            returnPacket = new ProtocolPacket(gw.Data);
                        }
                    }
                    else
                    {
                        returnPacket = new ProtocolPacket(null) { ErrorString = gw.Reason.ToString(), Status = ProtocolPacketStatus.Error };
                    }
                }
            }
            else
            {
                returnPacket = new ProtocolPacket(null) { ErrorString = "No response from Gateway.", Status = ProtocolPacketStatus.Timeout };
            }

            if (retransmit)
            {
                TransmitMessage(_lastTransmitMsg);
            }

            if (isSessionComplete)
            {
                Log.Debug("Abort further response.");
                _gatewaySession = new GatewaySession();
                UpperLayer?.ReceiveQueue.Add(returnPacket);
            }
            else
            {
                // Only the last reply's packet reaches the upper layer; packets built for earlier
                // parts are dropped when the next part is sent.
                if (_gatewaySession.Index + 1 < _gatewaySession.SendData.Count)
                {
                    // The same message object is reused with its sequence unchanged, so every
                    // part's reply must carry the request's one sequence number.
                    _gatewaySession.GatewayMsg.Data = _gatewaySession.SendData[++_gatewaySession.Index];
                    TransmitMessage(_gatewaySession.GatewayMsg);
                }
                else
                {
                    Log.Debug("Gateway Session Done");
                    _gatewaySession = new GatewaySession();
                    UpperLayer?.ReceiveQueue.Add(returnPacket);
                }
            }
        }

        private void TransmitMessage(GatewayMessage gm)
        {
            _lastTransmitMsg = gm;
            // 61184 equals 0xEF00, the PGN that HandleReceivedPacket accepts for replies.
            J1939TxMsgType jmsg = new J1939TxMsgType(0, 61184, 6, _gatewayTargetId, _gatewayToolId, gm.ToByteArray());
            LowerLayer?.Transmit(new ProtocolPacket(jmsg));
            // Arms the one-shot 3000 ms reply timer; each sent part restarts it.
            SetTimer(3000);
            _waitTimer.Change(3000, -1);
        }

        /// <summary>
        /// Returns the address left after removing the hundreds offset and sets the channel; the
        /// byte cast keeps only the low 8 bits, so ids above 555 wrap around.
        /// </summary>
        private static byte GetAddressAndChannelFromOffset(uint localTargetId, ref GatewayDataLink localChannel)
        {
            byte localAddress = 0;
            if (localTargetId >= 300)
            {
                localAddress = (byte)(localTargetId - 300);
                localChannel = GatewayDataLink.MIVOTOLink1and2;
            }
            else if (localTargetId >= 200)
            {
                localAddress = (byte)(localTargetId - 200);
                localChannel = GatewayDataLink.MIVOTOLink2;
            }
            else if (localTargetId >= 100)
            {
                localAddress = (byte)(localTargetId - 100);
                localChannel = GatewayDataLink.MIVOTOLink1;
            }
            else
            {
                localAddress = (byte)localTargetId;
                localChannel = GatewayDataLink.MIVOTOLink1;
            }
            return localAddress;
        }

        /// <summary>
        /// Exposes the byte counter widened to uint; each reply's sequence is compared with it.
        /// </summary>
        public uint NextReceiveSequenceNumber => _nextReceiveSeqNumber;

        public byte ExpectedSourceAddress => _expectedSourceAddress;

        public byte ExpectedDestinationAddress => _expectedDestinationAddress;

        private void HandleReceivedPacket(IProtocolPacket packet)
        {
            if (_gatewaySession != null && _gatewaySession.IsSessionActive)
            {
                var rxMsg = packet.MessageBody as J1939RxMsgType;

                // While a session is open, only J1939 messages with PGN 0xEF00 sent from the
                // gateway target to the tool are considered; everything else is dropped silently.
                if (rxMsg == null || rxMsg.MsgPgn != 0xEF00 ||
                    rxMsg.MsgDestination != ExpectedDestinationAddress || rxMsg.MsgSource != ExpectedSourceAddress)
                    return;
                var gw = GatewayMessage.Parse(rxMsg.MsgData);
                // The timer is stopped for any matching reply, before its sequence is checked.
                ClearTimer();
                if (gw.Sequence == NextReceiveSequenceNumber)
                {
                    Log.Debug("GatewayRxPacket: {0}", BitConverter.ToString(rxMsg.MsgData));
                    ProcessResponse(gw);
                }
                else
                {
                    Log.Debug("Packet Received out of Sequence: " + BitConverter.ToString(rxMsg.MsgData));
                }
            }
            else
            {
                // Without an open session, traffic is forwarded only when the last transmit asked
                // for pass-through, and then only J1939 messages addressed to the tool.
                if (_passAllRx)
                {
                    var rxMsg = packet.MessageBody as J1939RxMsgType;
                    if (rxMsg != null && rxMsg.MsgDestination == ExpectedDestinationAddress)
                    {
                        Log.Debug("Session not currently Active.  Passing on.");
                        UpperLayer.ReceiveQueue.Add(packet);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread 3000 ms after the last transmit unless a reply stopped the
        /// timer first.
        /// </summary>
        private void TimerExpired(Object state)
        {
            // Set here and cleared by ClearTimer; the session ends and a timeout packet goes up.
            _isTimedOut = true;
            Log.Debug("Gateway Timeout.");
            _gatewaySession.IsSessionActive = false;
            ProcessResponse(null);
        }

        private void SetTimer(int time)
        {
            // A period of -1 makes the timer one-shot; a due time of -1 disarms it.
            _waitTimer.Change(time, -1);
        }

        private void ClearTimer()
        {
            _waitTimer.Change(-1, -1);
            _isTimedOut = false;
        }

        protected override void Dispose(bool isSafeToDisposeManagedCode)
        {
            if (isSafeToDisposeManagedCode)
            {
                // Disarms the timer before disposing it, then lets the base layer release its own
                // resources.
                SetTimer(-1);
                _waitTimer.Dispose();
            }

            base.Dispose(isSafeToDisposeManagedCode);
        }
    }

}
