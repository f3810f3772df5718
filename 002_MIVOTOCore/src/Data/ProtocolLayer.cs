/*
 * Base for one layer in a protocol stack: neighbours are linked through the setters, Transmit
 * hands packets downward, and Dispose closes the receive queue once.
 */
using System.Collections.Concurrent;

namespace MIVOTO.Core.Data
{
    public abstract class ProtocolLayer : IProtocolLayer, System.IDisposable
    {
        public BlockingCollection<IProtocolPacket> ReceiveQueue { get; } = new BlockingCollection<IProtocolPacket>();

        private IProtocolLayer _lowerLayer;
        private IProtocolLayer _upperLayer;
        protected bool IsDisposed;
        private bool _passAllThrough;

        public IProtocolLayer UpperLayer => _upperLayer;
        public IProtocolLayer LowerLayer => _lowerLayer;

        public void SetUpperLayer(IProtocolLayer layer)
        {
            _upperLayer = layer;
        }
        public void SetLowerLayer(IProtocolLayer layer)
        {
            _lowerLayer = layer;
        }

        public virtual void Transmit(IProtocolPacket txPacket)
        {
            // Keeps the flag from the latest outgoing packet; if no lower layer is set, the packet
            // is silently dropped.
            _passAllThrough = txPacket.LayerShouldPassAllRxThrough;
            _lowerLayer?.Transmit(txPacket);
        }

        protected virtual void Dispose(bool isSafeToDisposeManagedCode)
        {
            // Repeat calls do nothing, so the queue is completed only once.
            if (IsDisposed) return;
            if (isSafeToDisposeManagedCode)
            {
                // Consumers blocked on the queue can drain it and then stop; any later Add call
                // throws.
                ReceiveQueue?.CompleteAdding();
            }
            IsDisposed = true;
        }
        public virtual void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
