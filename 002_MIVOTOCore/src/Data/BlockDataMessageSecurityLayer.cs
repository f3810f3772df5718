/*
 * Sits in a protocol stack between an upper and a lower layer, routing block-data and LabVIEW
 * messages through two security handlers built from the same AccessInfo. Outgoing packets go to
 * the handler that matches their body type, or straight down. Incoming packets are drained from
 * ReceiveQueue on a long-running task and routed the same way. _passAllThrough is the only state
 * shared between the two directions: each Transmit sets it, and the receive task reads it to
 * decide whether other bodies reach the upper layer.
 */
using System.Linq;
using MIVOTO.Core.Data.Legacy;
using NLog;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace MIVOTO.Core.Data
{
    public class BlockDataMessageSecurityLayer : ProtocolLayer
    {
        #region Fields

        private readonly BlockDataMessageSecurityHandler _securityHandler;
        private ILogger Log = LogManager.GetCurrentClassLogger();
        private bool _isDisposed = false;
        private readonly LabVIEWMessageSecurityHandler _securityHandlerLV;
        private bool _passAllThrough = false;

        #endregion

        #region public / .ctor

        public BlockDataMessageSecurityLayer(AccessInfo info)
        {
            _securityHandler = new BlockDataMessageSecurityHandler(this, info);
            _securityHandlerLV = new LabVIEWMessageSecurityHandler(this, info);
            // The consumer starts at construction, so packets added to ReceiveQueue are handled
            // from then on.
            StartSink();
        }

        public void StartSink()
        {
            //  Start in new thread
            Task.Factory.StartNew(() =>
            {
                // We try to read from Receive Queue and processes packet
                foreach (IProtocolPacket rxPacket in ReceiveQueue.GetConsumingEnumerable())
                {
                    try
                    {
                        HandleReceive(rxPacket);
                    }
                    catch (MIVOTODataLinkException e)
                    {
                        // A refused unlock ends only its own exchange: the requester gets the reason.
                        UpperLayer?.ReceiveQueue.Add(new ProtocolPacket(null) { Status = ProtocolPacketStatus.Error, ErrorString = e.Message });
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        #endregion

        #region public

        #region Transimit / Receive

        /// <summary>
        /// Runs on the sink task. Good packets are checked for LabVIEW bodies first, then block
        /// data. Any other body goes up only when pass-through is set and is otherwise dropped.
        /// Packets with an error status always go up unchanged.
        /// </summary>
        private void HandleReceive(IProtocolPacket rxPacket)
        {
            if (rxPacket.Status == ProtocolPacketStatus.Ok)
            {
                if (rxPacket.MessageBody is LabVIEWMessageType)
                {
                    Log.Debug("Handle LabviewMessageType");
                    _securityHandlerLV.HandleRxRequest(rxPacket);
                }
                else if (rxPacket.MessageBody is ComponentElinkBlockData)
                {
                    Log.Debug("Handle ComponentElinkBlockData");
                    //Handle Elink Cases
                    _securityHandler.HandleRxRequest(rxPacket);
                }
                else if (_passAllThrough)
                {
                    //Send non Elink to upper layer
                    Log.Debug("Passing Through... {0}", rxPacket.MessageBody?.ToString());
                    UpperLayer?.ReceiveQueue.Add(rxPacket);
                }
            }
            else
            {
                Log.Debug("Packet Recieved with error.  Passing on... {0}", rxPacket.ErrorString);
                UpperLayer?.ReceiveQueue.Add(rxPacket);
            }
        }

        public override void Transmit(IProtocolPacket txPacket)
        {
            // Set before dispatch so the receive task already sees it when replies to this packet
            // arrive; it holds until the next Transmit.
            _passAllThrough = txPacket.LayerShouldPassAllRxThrough;

            //Send packet to security handler
            if (txPacket.MessageBody is ComponentElinkBlockData data)
            {
                Log.Debug("Transmit BD {0}", data.ToString());
                _securityHandler.HandleTxRequest(txPacket);
            }
            else if (txPacket.MessageBody is LabVIEWMessageType lvData)
            {
                Log.Debug("Transmit Legacy {0}", lvData.ToString());
                _securityHandlerLV.HandleTxRequest(txPacket);
            }
            else
            {
                LowerLayer.Transmit(txPacket);
            }
        }

        #endregion

        #endregion

        #region Dispose

        protected override void Dispose(bool isSafeToDisposeManagedCode)
        {
            // The flag makes repeated calls do nothing, and the handlers are disposed only on the
            // managed path.
            if (!_isDisposed)
            {
                if (isSafeToDisposeManagedCode)
                {
                    _securityHandler.Dispose();
                    _securityHandlerLV.Dispose();
                }

                _isDisposed = true;
                base.Dispose(isSafeToDisposeManagedCode);
            }
        }
        #endregion
    }
}
