/*
 * A protocol layer that sends all traffic through a GatewaySecurityHandler created with this layer
 * as its owner. Packets passed to Transmit go to the handler's transmit path. A background task
 * takes received packets from ReceiveQueue and hands them to the handler, which forwards them
 * through this layer's LowerLayer and UpperLayer.
 */
using System.Threading.Tasks;
using MIVOTO.Core.Data;
using NLog;

namespace MIVOTO.Comm.J1939.Gateway
{
    public class GatewaySecurityLayer : ProtocolLayer
    {
        private ILogger Log = LogManager.GetCurrentClassLogger();
        private readonly GatewaySecurityHandler _securityHandler;
        private bool _passAllRx;

        public GatewaySecurityLayer()
        {
            _securityHandler = new GatewaySecurityHandler(this);
            // The sink starts in the constructor, so packets placed in ReceiveQueue are consumed
            // as soon as the layer exists.
            StartSink();
        }

        #region InternalMethods

        public void StartSink()
        {
            Task.Factory.StartNew(() =>
            {
                foreach (var packet in ReceiveQueue.GetConsumingEnumerable())
                {
                    HandleRx(packet);
                }
            }, TaskCreationOptions.LongRunning);
        }

        private void HandleRx(IProtocolPacket packet)
        {
            this._securityHandler.HandleRxRequest(packet);
        }

        #endregion

        public override void Transmit(IProtocolPacket txPacket)
        {
            _passAllRx = txPacket.LayerShouldPassAllRxThrough;
            this._securityHandler.HandleTxRequest(txPacket);
        }
    }
}
