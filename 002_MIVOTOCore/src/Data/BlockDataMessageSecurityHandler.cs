/*
 * Relays block-data read and write requests from the upper protocol layer to the receiver, and
 * steers the receiver's answers back up through a small state machine. HandleTxRequest saves the
 * outgoing block-data message and its addresses and sends it down. HandleRxRequest feeds each
 * reply into SecurityStateMachine, which reads the shared _readWriteState to decide what the reply
 * means. A locked L1 or L2 reply with a seed leads to a SeedKey command carrying the computed key.
 * A successful key write then resends the saved original. Any final reply is queued upward by
 * Finished, which also resets the state and the retry counter.
 */
using System;
using System.Threading;
using MIVOTO.Core.Data.Legacy;
using NLog;

namespace MIVOTO.Core.Data
{
    /// <summary>
    ///     Handles requests related to an SDARS receiver's security access levels.
    /// </summary>
    public class BlockDataMessageSecurityHandler : IDisposable
    {
        private readonly IProtocolLayer _protocolLayer;
        /// <summary>
        /// Per instance, so each handler follows only its own exchange.
        /// </summary>
        private BlockDataState _readWriteState;
        private ushort _seed;
        private ushort _key;
        /// <summary>
        /// Holds the latest packet from either direction. OriginalReadWrite and WriteKey reuse it
        /// as the outgoing packet and overwrite its body.
        /// </summary>
        private IProtocolPacket _packet;
        /// <summary>
        /// The addresses are captured from the original request, so later resends and key writes go
        /// to the same receiver even after _packet has been replaced by a reply.
        /// </summary>
        private byte _targetId;
        private byte _sourceId;
        private bool _disposed;
        private readonly Thread _stateMachineThread;
        /// <summary>
        /// The command that the next reply should carry. It is set to the original command before a
        /// resend and to SeedKey before a key write.
        /// </summary>
        private ComponentElinkBlockData.ComponentCommand _expectedCommand;
        private readonly AccessInfo _security;
        /// <summary>
        /// Each locked reply decrements the counter, and a reply that brings it to zero is
        /// forwarded. Example: first locked reply, 2 to 1, and the key is written; second locked
        /// reply, 1 to 0, and that reply goes up.
        /// </summary>
        private int _retryCount = 2;

        private ComponentElinkBlockData _localMsg = new ComponentElinkBlockData();
        private ComponentElinkBlockData _finalRsp = new ComponentElinkBlockData();
        private ComponentElinkBlockData _originalMsg = new ComponentElinkBlockData();
        private ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="protocolLayer">The protocol layer used to send and receive packets.</param>
        /// <param name="accessInfo">The current user's access information.</param>
        public BlockDataMessageSecurityHandler(ProtocolLayer protocolLayer, AccessInfo accessInfo)
        {
            _protocolLayer = protocolLayer;
            _readWriteState = BlockDataState.OriginalReadWrite;
            _stateMachineThread = null;
            _security = accessInfo;
        }

        /// <summary>
        ///     Processes incoming packets from ECP to determine if they are
        ///     security level recalculation requests and handles them accordingly.
        /// </summary>
        /// <param name="packet">The packet to process.</param>
        public void HandleRxRequest(IProtocolPacket packet)
        {
            _packet = packet;
            // At most one of these three casts succeeds, depending on the runtime type of the
            // body.
            LabVIEWMessageType labViewMsg = packet.MessageBody as LabVIEWMessageType;
            ComponentElinkBlockData bdMessage = packet.MessageBody as ComponentElinkBlockData;
            byte[] receivedData = packet.MessageBody as byte[];

            if (receivedData != null)
            {
                // Bytes 2 and 3 form a big-endian length, so the array needs at least four bytes.
                // Example: 0x80, 0x00 gives 32768, and the array is parsed as block data.
                int totalLength = receivedData[2] << 8 | receivedData[3];
                if (totalLength >= 32768) // large block data packets will sometimes times come in as just a byte array
                {
                    // The parsed message is then routed into the state machine by the bdMessage
                    // branch below.
                    bdMessage = ComponentElinkBlockData.Parse(receivedData);
                }
                else // forward on originally read or written data from a collection execution.
                {
                    _readWriteState = BlockDataState.OriginalReadWrite;
                    _retryCount = 2;
                    _protocolLayer.UpperLayer?.ReceiveQueue.Add(new ProtocolPacket(receivedData));
                }
            }

            // LabVIEW messages take priority over block data and always reset the exchange before
            // being passed up.
            if (labViewMsg != null) // We dont care about old style messages or raw byte arrays.  just forward on the original code.
            {
                _readWriteState = BlockDataState.OriginalReadWrite;
                _retryCount = 2;
                _protocolLayer.UpperLayer?.ReceiveQueue.Add(new ProtocolPacket(labViewMsg));
            }
            else if (bdMessage != null) // Block data messages are where the the magic happends
            {
                SecurityStateMachine(bdMessage);
            }
            else if (packet.MessageBody == null) // a null packet is always bad, reset the security state and forward on the empty message.
            {
                // Any other unrecognised body type falls through every branch and is not forwarded
                // at all.
                _readWriteState = BlockDataState.OriginalReadWrite;
                _retryCount = 2;
                _protocolLayer.UpperLayer?.ReceiveQueue.Add(packet);
            }
        }

        /// <summary>
        /// Entry point for outgoing packets. Block-data messages start a fresh exchange, LabVIEW
        /// messages pass straight down, and other body types are dropped.
        /// </summary>
        public void HandleTxRequest(IProtocolPacket packet)
        {
            _packet = packet;
            LabVIEWMessageType originalLvMsg = _packet.MessageBody as LabVIEWMessageType;
            ComponentElinkBlockData originalBdMsg = _packet.MessageBody as ComponentElinkBlockData;
            if (originalBdMsg != null)
            {
                Log.Debug("Trasmit new BD message.");
                // Resetting here abandons any half-finished exchange, so the new message is stored
                // as the original in the switch below.
                _readWriteState = BlockDataState.OriginalReadWrite;
                SecurityStateMachine(originalBdMsg);
            }
            else if (originalLvMsg != null)
            {
                _protocolLayer.LowerLayer.Transmit(packet);
            }
        }

        private void SecurityStateMachine(ComponentElinkBlockData bdMessage)
        {
            Log.Debug("ReadWriteStateA {0}", _readWriteState);
            // A null message still produces an empty reply upward, so the upper layer is not left
            // waiting.
            if (bdMessage == null)
            {
                _finalRsp = new ComponentElinkBlockData();
                Finished();
                return;
            }

            // SeedKey is exempt because a key-write reply carries that command. An unexpected
            // command resets the state, and the switch then handles the message as a new original
            // request.
            if (bdMessage.Command != _expectedCommand && bdMessage.Command != ComponentElinkBlockData.ComponentCommand.SeedKey)
            {
                // received a response, but not what we expected, reset the state machine to original requested read/write

                _readWriteState = BlockDataState.OriginalReadWrite;

                // The receiver did not expect an original request, but followed the received command with a nack.
                // just skip the rest of the state machine, and report back the data immediatly.
                if (bdMessage.Command == ComponentElinkBlockData.ComponentCommand.NoPriorRequest)
                {
                    // Marking the exchange as Done makes the switch call Finished, which forwards
                    // this reply unchanged.
                    _readWriteState = BlockDataState.Done;
                    _finalRsp = bdMessage;
                }
            }

            Log.Debug("ReadWriteStateB {0}", _readWriteState);
            switch (_readWriteState)
            {
                case BlockDataState.OriginalReadWrite:
                    _originalMsg = bdMessage;
                    // TargetAddress is narrowed to a byte, while SourceAddress is stored as it is.
                    _targetId = (byte) _packet.TargetAddress;
                    _sourceId = _packet.SourceAddress;
                    OriginalReadWrite(_packet);
                    break;
                case BlockDataState.OriginalReadWriteRsp:
                    HandleReadWriteResponse(bdMessage);
                    break;
                case BlockDataState.WriteKeyRsp:
                    // After a key write, SUCCESS resends the original request and LockedL1 is
                    // handled like a locked original reply, using up a retry. Any other status
                    // ends the exchange and goes up as the final reply.
                    if (bdMessage.Status == ComponentElinkBlockData.ComponentCommandStatus.SUCCESS)
                    {
                        OriginalReadWrite(_packet);
                    }
                    else if (bdMessage.Status == ComponentElinkBlockData.ComponentCommandStatus.LockedL1)
                    {
                        HandleReadWriteResponse(bdMessage);
                    }
                    else
                    {
                        _finalRsp = bdMessage;
                        _readWriteState = BlockDataState.Done;
                        Finished();
                    }
                    break;
                case BlockDataState.Done:
                    Finished();
                    break;
                default:
                    Finished();
                    break;
            }
        }

        /// <summary>
        /// Decides whether a reply needs unlocking, and either writes a key or forwards the reply.
        /// </summary>
        private void HandleReadWriteResponse(ComponentElinkBlockData bdMessage)
        {
            // An L2 lock needs Factory access. Otherwise the exception propagates out through
            // HandleRxRequest to its caller.
            if ((bdMessage.Status == ComponentElinkBlockData.ComponentCommandStatus.LockedL2) &&
                (_security.AccessLevel != UserLevel.Factory))
            {
                throw new MIVOTODataLinkException("Factory level access required.", MIVOTODataLinkException.ExceptionReason.AccessLevel);
            }
            if ((bdMessage.Status == ComponentElinkBlockData.ComponentCommandStatus.LockedL1) ||
                (bdMessage.Status == ComponentElinkBlockData.ComponentCommandStatus.LockedL2))
            {
                // subtract retry count.  if exceeded forward on configuration exception response.
                _retryCount--;
                if (_retryCount <= 0)
                {
                    _finalRsp = bdMessage;
                    _readWriteState = BlockDataState.Done;
                    Finished();
                    return;
                }

                // received response is config exception. set packet security state to WriteKeyRsp
                if (bdMessage.Data != null && bdMessage.Data.Length != 0)
                {
                    try
                    {
                        // A configuration exception will tell us what key we need. 
                        _readWriteState = BlockDataState.WriteKeyRsp;

                        // The seed arrives big-endian and is reversed in place on little-endian
                        // hosts. Example: {0x12, 0x34} becomes {0x34, 0x12}, which reads as
                        // 0x1234. With more than two bytes, reversing the whole array makes the
                        // last two bytes the seed.
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(bdMessage.Data);
                        }
                        // Data of a single byte throws here, and the catch below handles it.
                        _seed = BitConverter.ToUInt16(bdMessage.Data, 0);

                        // send security response and re-send original collection command
                        WriteKey(_packet, bdMessage.Status);
                    }
                    catch (Exception) // Invalid seed
                    {
                        // The locked reply goes up as the final reply.
                        _finalRsp = bdMessage;
                        _readWriteState = BlockDataState.Done;
                        Finished();
                    }
                }
                else
                {
                    // Without a seed no key can be written, so the locked reply goes up.
                    _finalRsp = bdMessage;
                    _readWriteState = BlockDataState.Done;
                    Finished();
                }
            }
            // received response is not a config exception, just forward on to next layer
            else
            {
                // Unlocked replies, including errors other than L1 and L2 locks, end the exchange
                // and go up as the final reply.
                _finalRsp = bdMessage;
                _readWriteState = BlockDataState.Done;
                Finished();
            }			
        }

        /// <summary>
        /// Restores the starting state and retry count, ready for the next request, then queues
        /// _finalRsp as a new packet.
        /// </summary>
        private void Finished()
        { 
            var packet = new ProtocolPacket(_finalRsp);
            _readWriteState = BlockDataState.OriginalReadWrite;
            _retryCount = 2;
            _protocolLayer.UpperLayer?.ReceiveQueue.Add(packet);
        }

        private void OriginalReadWrite(IProtocolPacket packet)
        {
            // The state is set before transmitting, so a reply that arrives quickly is already
            // read as the answer to this request.
            _readWriteState = BlockDataState.OriginalReadWriteRsp;
            _expectedCommand = _originalMsg.Command;
            // Restores the saved original body, because _packet may now hold a reply or a previous
            // key message.
            packet.MessageBody = _originalMsg;
            packet.SetSourceId(_sourceId);
            packet.SetTargetId(_targetId);
            _protocolLayer.LowerLayer.Transmit(packet);
        }

        private void WriteKey(IProtocolPacket packet, ComponentElinkBlockData.ComponentCommandStatus status)
        {
            // The key request is rebuilt on every call, and SeedKey becomes the expected reply
            // command.
            _localMsg = new ComponentElinkBlockData
            {
                Command = ComponentElinkBlockData.ComponentCommand.SeedKey
            };
            _expectedCommand = _localMsg.Command;

            // Calculate the proper level key based on the level requested
            if (status == ComponentElinkBlockData.ComponentCommandStatus.LockedL1)
            {
                _key = SecurityUtility.GenerateSecurityKey(_seed);
            }
            else if (status == ComponentElinkBlockData.ComponentCommandStatus.LockedL2)
            { 
                _key = SecurityUtility.GenerateSecurityKey2(_seed);
            }

           
            // The key is sent as two big-endian bytes, mirroring how the seed was read.
            byte[] data = BitConverter.GetBytes(Convert.ToUInt16(_key));
            if (BitConverter.IsLittleEndian )
                Array.Reverse(data);
            _localMsg.Data = data;

            
            _readWriteState = BlockDataState.WriteKeyRsp;
            packet.MessageBody = _localMsg;
            packet.SetSourceId(_sourceId);
            packet.SetTargetId(_targetId);

            _protocolLayer.LowerLayer.Transmit(packet);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The _disposed flag makes repeated Dispose calls do nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    _stateMachineThread?.Abort();
                }

                _disposed = true;
            }
        }
    }
}
