/*
 * Sits between an upper and a lower protocol layer and routes MAP session traffic through a
 * J1939MAPProtocolStackHandler. A long-running background task drains received packets from
 * ReceiveQueue. Each one is either forwarded straight to the upper layer or given to the handler.
 * Outgoing packets whose body is a MAPSession go to the handler, and all others go directly down.
 * The pass-through choice comes from the most recently transmitted packet.
 */
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.J1939;
using NLog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MIVOTO.J1939.MAP
{
    public class J1939MAPProtocolLayer : ProtocolLayer
    {
        // ReSharper disable once InconsistentNaming

        private readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private readonly J1939MAPProtocolStackHandler _handler;
        /// <summary>
        /// Written by Transmit and read on the sink task, so a transmitted packet's flag decides
        /// how later received packets are routed.
        /// </summary>
        private bool _passAllThrough;

        private CancellationTokenSource _cancellationSource = null;

        public J1939MAPProtocolLayer()
        {
            _handler = new J1939MAPProtocolStackHandler(this, ReceiveQueue);
            StartSink();
        }



        public void StartSink()
        {
            _cancellationSource = new CancellationTokenSource();
            Task.Factory.StartNew(() =>
            {
                // Blocks waiting for each packet and ends only when the queue is marked complete
                // for adding.
                foreach (var message in ReceiveQueue.GetConsumingEnumerable())
                {
                    HandleReceive(message);
                }
            },
            _cancellationSource.Token,
            TaskCreationOptions.LongRunning,
            TaskScheduler.Default);
        }

        private void HandleReceive(IProtocolPacket rxPacket)
        {
            if (_passAllThrough)
            {
                UpperLayer?.ReceiveQueue.Add(rxPacket);
                return;
            }

            _handler.HandleReceive(rxPacket);
        }

        public override void Transmit(IProtocolPacket txPacket)
        {
            _passAllThrough = txPacket.LayerShouldPassAllRxThrough;

            if (txPacket.MessageBody is Core.Data.MAP.MAPSession)
            {
                _handler.Transmit(txPacket);
                return;
            }
           
            Log.Debug("Passing Tx Msg Through");
            LowerLayer.Transmit(txPacket);
        }

        #region IDisposable

        protected override void Dispose(bool isSafeToDisposeManagedCode)
        {
            if (isSafeToDisposeManagedCode)
            {
                // dispose managed _state (managed objects)
                _handler?.Dispose();
            }

            base.Dispose(isSafeToDisposeManagedCode);
        }

        #endregion
    }
}
