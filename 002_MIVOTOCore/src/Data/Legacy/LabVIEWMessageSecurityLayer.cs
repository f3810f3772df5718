/*
 * Places the security handler in a protocol stack. Outgoing legacy messages go through the
 * handler, and other outgoing packets go straight down. A background task drains ReceiveQueue,
 * routing legacy replies to the handler and other packets upward depending on their status and the
 * pass-through setting.
 */
using System;
using System.Threading.Tasks;
using NLog;

namespace MIVOTO.Core.Data.Legacy
{
    public class LabVIEWMessageSecurityLayer : ProtocolLayer
    {
        private readonly LabVIEWMessageSecurityHandler _securityHandler;
        private readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private bool _passAllThrough;


        /// <summary>
        /// The handler gets this layer so it can reach the same upper and lower neighbours, and the
        /// receive task starts immediately.
        /// </summary>
        public LabVIEWMessageSecurityLayer(AccessInfo info)
        {
            _securityHandler = new LabVIEWMessageSecurityHandler(this, info);
            StartSink();
        }

        public void StartSink()
        {
            // RX Sink
            Task.Factory.StartNew(() =>
                {
                    // Runs on a long-running task and blocks while waiting for packets, handling
                    // them one at a time in arrival order.
                    foreach (var packet in ReceiveQueue.GetConsumingEnumerable())
                    {
                        Log.Trace("Reveived Packet");

                        try
                        {
                            HandleReceive(packet);
                        }
                        catch (MIVOTODataLinkException e)
                        {
                            // A refused unlock ends only its own exchange: the requester gets the reason.
                            UpperLayer?.ReceiveQueue.Add(new ProtocolPacket(null) { Status = ProtocolPacketStatus.Error, ErrorString = e.Message });
                        }
                    }
                    // This line is reached only when the queue's consuming enumeration ends.
                    Log.Trace("Task Complete");
                },
                TaskCreationOptions.LongRunning);
        }

        private void HandleReceive(IProtocolPacket rxPacket)
        {
            // Packets with an error status are passed up untouched, whatever their body.
            if (rxPacket.Status == ProtocolPacketStatus.Ok)
            {
                if (rxPacket.MessageBody is LabVIEWMessageType)
                {
                    Log.Trace("Reveived Legacy Message");

                    _securityHandler.HandleRxRequest(rxPacket);
                }
                else
                {
                    // Non-legacy packets are dropped unless the most recent transmit asked for
                    // pass-through.
                    Log.Trace("Received non-Legacy Message");
                    // If we are not a Legacy message just pass through
                    if (_passAllThrough)
                    {
                        Log.Debug("Passing through...");
                        
                            UpperLayer?.ReceiveQueue.Add(rxPacket);

                        
                    }
                }
            }
            else
            {
                // Ok, there was an error..pass it through
                Log.Debug("Packet Error...passing through.");
                
                    UpperLayer?.ReceiveQueue.Add(rxPacket);

                
            }
        }


        /// <summary>
        /// Pass-through is taken from each outgoing packet and stays in effect for all later
        /// received non-legacy packets until the next transmit.
        /// </summary>
        public override void Transmit(IProtocolPacket txPacket)
        {
            // Tx Sink
            _passAllThrough = txPacket.LayerShouldPassAllRxThrough;
            Log.Trace("Tx Msg: PassAllThrough:{0}, WaitForRsp:{1}", _passAllThrough, txPacket.WaitForMessageResponse);

            if (txPacket.MessageBody is LabVIEWMessageType)
            {
                // We are Legacy message
                Log.Trace("Handling this Legacy message.");
                _securityHandler.HandleTxRequest(txPacket);
            }
            else
            {
                // We are not a Lagacy message, just send packet
                Log.Trace("Passing Tx Msg Through");
                LowerLayer.Transmit(txPacket);
            }
        }

        protected override void Dispose(Boolean isSafeToDisposeManagedCode)
        {
            base.Dispose(isSafeToDisposeManagedCode);
        }
    }
}
