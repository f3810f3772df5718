/*
 * Runs the unlock exchange for legacy messages between a protocol layer's upper and lower
 * neighbours. A transmit request stores the message and sends it down, and each reply drives
 * SecurityStateMachine. On a locked reply the handler either writes a key from a seed embedded in
 * the reply, or first reads a seed and then writes the key, and on success it resends the
 * original. Each finished exchange wraps _finalRsp in a new packet for the upper layer. State,
 * seed, key, addresses and retry allowance are single per-instance fields shared by the transmit
 * and receive paths.
 */
using System;
using MIVOTO.Core.Data.Legacy.Enums;
using NLog;

namespace MIVOTO.Core.Data.Legacy
{
    public class LabVIEWMessageSecurityHandler : IDisposable
    {
        /// <summary>
        /// _localMsg is reused for every seed read and key write, while _originalMsg keeps the
        /// caller's request so it can be resent after unlocking.
        /// </summary>
        private readonly LabVIEWMessageType _localMsg = new LabVIEWMessageType();
        private LabVIEWMessageType _finalRsp = new LabVIEWMessageType();
        private LabVIEWMessageType _originalMsg = new LabVIEWMessageType();
        private readonly IProtocolLayer _protocolLayer;
        /// <summary>
        /// Per instance, so each handler follows only its own exchange.
        /// </summary>
        private lv_state _readWriteState;
        /// <summary>
        /// _seed comes from the device reply, and _key is derived from it by SecurityUtility; both
        /// are 16 bits.
        /// </summary>
        private ushort _seed;
        private ushort _key;
        /// <summary>
        /// This is the number of locked replies allowed per exchange. Starting at 2, the first
        /// locked reply triggers one unlock attempt and a second one ends the exchange.
        /// </summary>
        int _retryCount = 2;
        private IProtocolPacket _packet;
        /// <summary>
        /// These addresses are captured from the original request packet and stamped on every
        /// unlock message and on the resend.
        /// </summary>
        private byte _targetId;
        private byte _sourceId;
        /// <summary>
        /// This is the command the next reply should carry; a reply with any other command restarts
        /// the state machine.
        /// </summary>
        private lv_cmd_t _expectedCommand;

        private readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private readonly AccessInfo _security;


        /// <summary>
        /// The layer passed in supplies both neighbours: LowerLayer for transmits and UpperLayer
        /// for replies.
        /// </summary>
        public LabVIEWMessageSecurityHandler(ProtocolLayer protocolLayer, AccessInfo accessInfo)
        {
            _protocolLayer = protocolLayer;
            _readWriteState = lv_state.OriginalReadWrite;
            _security = accessInfo;
            ResetStateMachine();
        }

        /// <summary>
        /// Accepts a reply packet whose body is raw bytes, a LabVIEWMessageType or null, and feeds
        /// the resulting message to the state machine.
        /// </summary>
        public void HandleRxRequest(IProtocolPacket packet)
        {
            // Receiving usually the responses

            _packet = packet;
            LabVIEWMessageType msg = null;

            if (packet.MessageBody is byte[] data)
            {
                // Raw bytes are decoded by LvUtilities.UnBundleMessage before use.
                msg = LvUtilities.UnBundleMessage(data);
            }
            else if (packet.MessageBody is LabVIEWMessageType lvm)
            {
                msg = lvm;
            }
            else if (packet.MessageBody == null)
            {
                // Just ignore empty packets
                ResetStateMachine();
                // An empty body is forwarded unchanged only when an upper layer exists. Otherwise,
                // like a body of any other type, it reaches the state machine as null.
                if (_protocolLayer.UpperLayer != null)
                {
                    SendToUpperLayer(packet);
                    return;
                }
            }

            // Ok We got something, yes!
            SecurityStateMachine(msg);
 
        }


        private void SendToUpperLayer(IProtocolPacket packet)
        {
            _protocolLayer.UpperLayer?.ReceiveQueue.Add(packet);
        }

        /// <summary>
        /// Starts a new exchange by forcing the state back to OriginalReadWrite before the message
        /// is examined, so any half-finished exchange is abandoned.
        /// </summary>
        public void HandleTxRequest(IProtocolPacket packet)
        {
            // Transmit Message
            _packet = packet;
            var msg = packet.MessageBody as LabVIEWMessageType;

            // Always reset the the initial state
            _readWriteState = lv_state.OriginalReadWrite;
            
            // To infrastructure to handle Group Messages
            if (msg != null)
            {
                SecurityStateMachine(msg);
            }
            else
            {
                // A non-legacy body is refused: the same packet goes back up with an error string,
                // and nothing is transmitted.
                if (_protocolLayer.UpperLayer != null)
                {
                    packet.ErrorString = "Did not recieve a LabVIEWMessageType for Tx Request.";
                    SendToUpperLayer(packet);
                }
            }
        }

        private void ResetStateMachine()
        {
            _readWriteState = lv_state.OriginalReadWrite;
            _retryCount = 2;
        }


        /// <summary>
        /// Each call handles one step: it reads the current state, sends at most one message down
        /// or one packet up, and sets the next state. A typical trace is original request, then
        /// LV_RSP_LOCKED, then seed read, then LV_RSP_SUCCESS with the seed, then key write, then
        /// LV_RSP_SUCCESS, then the original resent, then its reply sent up.
        /// </summary>
        private void SecurityStateMachine(LabVIEWMessageType lvMessage)
        {
            // A null message ends the exchange with a fresh default reply, whose Action is
            // LV_RSP_FAILED.
            if (lvMessage == null)
            {
                _finalRsp = new LabVIEWMessageType();
                Finished();
                return;
            }

            // if we got a legacy message response diffrent form our expected command.
            if (lvMessage.Command != _expectedCommand)
            {
                // Resetting also restores the retry allowance, and the switch below then treats
                // this message as a new original request.
                ResetStateMachine();
                Log.Debug("Resetting State Machine: State:{2} Expected {0} and received {1}", _expectedCommand,
                    lvMessage.Command, _readWriteState);
            }

            switch (_readWriteState)
            {
                case lv_state.OriginalReadWrite:
                    // Send Original Request
                    _originalMsg = lvMessage;

                    // The packet's addresses are saved here because later steps overwrite the
                    // packet body but must still reach the same device.
                    _targetId = (byte) _packet.TargetAddress;
                    _sourceId = _packet.SourceAddress;

                    OriginalReadWrite(_packet);
                    break;

                case lv_state.OriginalReadWriteRsp:
                {

                    // LOCKED2 needs factory access. The exception escapes to the layer's receive
                    // loop, which reports its message to the upper layer.
                    if (lvMessage.Action == lv_action_t.LV_RSP_LOCKED2 && _security.AccessLevel != UserLevel.Factory)
                    {
                        throw new MIVOTODataLinkException("Factory level access required.",
                            MIVOTODataLinkException.ExceptionReason.AccessLevel);
                    }

                    if (lvMessage.Action == lv_action_t.LV_RSP_LOCKED ||
                        lvMessage.Action == lv_action_t.LV_RSP_LOCKED2)
                    {
                            // The allowance starts at 2, so the first locked reply leaves 1 and an
                            // unlock is tried. If the resent request is locked again, the count
                            // drops to 0 and that reply becomes final.
                            _retryCount--;

                            // Once the allowance reaches zero, the locked reply is sent up as the
                            // final answer and the exchange ends.
                            if (_retryCount <= 0)
                            {
                                _finalRsp = lvMessage;
                                _readWriteState = lv_state.Done;
                                Finished();
                                break;
                            }

                            // A LOCKED2 reply carrying a nonzero value is used directly as the
                            // seed for GenerateSecurityKey2, which skips the separate seed read.
                            if (lvMessage.Data != null && lvMessage.Data.u32 != 0 &&
                                lvMessage.Action == lv_action_t.LV_RSP_LOCKED2)
                            {
                                // Seed embedded with Locked2
                                // We have a seed, lets try to unlock it don't try Key2 for older machines
                                try
                                {
                                    _readWriteState = lv_state.WriteKeyRsp;
                                    // Convert.ToUInt16 throws OverflowException when the embedded
                                    // value exceeds 65535, and the catch then falls back to
                                    // reading a seed and using the first key algorithm.
                                    _seed = Convert.ToUInt16(lvMessage.Data.u32);
                                    WriteKey(_packet, lvMessage.Action);
                                }
                                catch (Exception)
                                {
                                    // Fall back to unlock 1
                                    _readWriteState = lv_state.ReadSeedRsp;
                                    ReadSeed(_packet);
                                }
                                
                            }
                            else
                            {
                                // try an unlock 1
                                _readWriteState = lv_state.ReadSeedRsp;
                                ReadSeed(_packet);
                            }
                    }
                    else
                    {
                        // We got something other than a locked response, we must be good
                        _finalRsp = lvMessage;
                        _readWriteState = lv_state.Done;
                        Finished();
                    }
                }
                    break;

                case lv_state.ReadSeedRsp:
                    // A successful seed read leads to a key write with the first algorithm, and
                    // any other reply is passed up as final.
                    if (lvMessage.Action == lv_action_t.LV_RSP_SUCCESS)
                    {
                        _readWriteState = lv_state.WriteKeyRsp;
                        _seed = Convert.ToUInt16(lvMessage.Data.u32);
                        WriteKey(_packet, lv_action_t.LV_RSP_LOCKED);
                    }
                    else
                    {
                        _finalRsp = lvMessage;
                        _readWriteState = lv_state.Done;
                        Finished();
                    }

                    break;

                case lv_state.WriteKeyRsp:

                    // After an accepted key the original request is sent again and the state
                    // returns to OriginalReadWriteRsp, so a still-locked reply counts against the
                    // remaining allowance.
                    if (lvMessage.Action == lv_action_t.LV_RSP_SUCCESS)
                    {
                        OriginalReadWrite(_packet);
                    }
                    else
                    {
                        _finalRsp = lvMessage;
                        _readWriteState = lv_state.Done;
                        Finished();
                    }

                    break;
                // A reply that arrives in Done, or in an unknown state, is answered by sending the
                // current _finalRsp up again.
                case lv_state.Done:
                    Finished();
                    break;
                default:
                    Finished();
                    break;
            }
        }

        /// <summary>
        /// Wraps _finalRsp in a new packet. The reset comes before sending, so a next message sent
        /// as soon as the reply arrives starts from OriginalReadWrite.
        /// </summary>
        private void Finished()
        {
            // Reset state machine and send back a response
            var packet = new ProtocolPacket(_finalRsp);
            ResetStateMachine();
            SendToUpperLayer(packet);
        }


        /// <summary>
        /// Sends the stored original with response waiting on and pass-through off, and makes its
        /// command the expected one.
        /// </summary>
        private void OriginalReadWrite(IProtocolPacket packet)
        {
            Log.Debug("Original Read Write {0} Target:{1}", _originalMsg.Command, _targetId);
            _readWriteState = lv_state.OriginalReadWriteRsp;
            _expectedCommand = _originalMsg.Command;

            packet.MessageBody = _originalMsg;
            packet.SetSourceId(_sourceId);
            packet.SetTargetId(_targetId);
            packet.LayerShouldPassAllRxThrough = false;
            packet.WaitForMessageResponse = true;
            _protocolLayer.LowerLayer.Transmit(packet);
        }


        /// <summary>
        /// Builds an LV_WRITE of LV_UNLOCK_ID in the shared _localMsg, and the action argument
        /// picks the key algorithm. LV_RSP_LOCKED uses GenerateSecurityKey, LV_RSP_LOCKED2 uses
        /// GenerateSecurityKey2, and any other value leaves the previous _key in place.
        /// </summary>
        private void WriteKey(IProtocolPacket packet, lv_action_t action)
        {
            Log.Debug("Write Key");

            _localMsg.Action = lv_action_t.LV_WRITE;
            _localMsg.Command = lv_cmd_t.LV_UNLOCK_ID;
            _expectedCommand = _localMsg.Command;
            // The unlock message targets the same legacy source as the original request.
            _localMsg.Source = _originalMsg.Source;

            if (action == lv_action_t.LV_RSP_LOCKED)
            {
                _key = SecurityUtility.GenerateSecurityKey(_seed);
            }
            else if (action == lv_action_t.LV_RSP_LOCKED2)
            {
                _key = SecurityUtility.GenerateSecurityKey2(_seed);
            }

            _localMsg.Data.u32 = Convert.ToUInt32(_key);
            _readWriteState = lv_state.WriteKeyRsp;

            packet.MessageBody = _localMsg;
            packet.SetSourceId(_sourceId);
            packet.SetTargetId(_targetId);
            _protocolLayer.LowerLayer.Transmit(packet);
        }

        /// <summary>
        /// Requests a seed with an LV_READ of LV_UNLOCK_ID and zero data; the reply is handled in
        /// the ReadSeedRsp state.
        /// </summary>
        private void ReadSeed(IProtocolPacket packet)
        {
            Log.Debug("Read Seed");
            
            _localMsg.Action = lv_action_t.LV_READ;
            _localMsg.Command = lv_cmd_t.LV_UNLOCK_ID;
            _expectedCommand = _localMsg.Command;
            _localMsg.Source = _originalMsg.Source;
            _localMsg.Data.u32 = 0x00000000;
            _localMsg.ToByteArray();
            _readWriteState = lv_state.ReadSeedRsp;

            packet.MessageBody = _localMsg;
            packet.SetSourceId(_sourceId);
            packet.SetTargetId(_targetId);
            _protocolLayer.LowerLayer.Transmit(packet);
        }

        public void Dispose()
        {
            
        }
    }
}
