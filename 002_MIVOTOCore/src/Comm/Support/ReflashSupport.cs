/*
 * Sends an already built ProtocolPacket stamped with the base class's source and target ids, and
 * asks the layer to pass every received packet through. It then takes one reply from the receive
 * queue. Raw byte arrays and TTL-style reflash replies both yield Data. DataOK is set only when
 * those bytes are non-null, and a timeout gives a default response.
 */
using MIVOTO.Core.Data;
using NLog;
using TTLStyleReflashMessage = MIVOTO.Core.Data.Legacy.TTLStyleReflashMessage;

namespace MIVOTO.Core.Comm.Support
{
    public class ReflashSupport :CommSupportBase
    {
        private static readonly NLog.ILogger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <inheritdoc />
        public ReflashSupport(uint targetId, IProtocolLayer layer) : base(layer, targetId)
        {
        }

        public DataManagerResponse HandleProtocolPacket(ProtocolPacket packet)
        {
            // The default wait is 5000 ms. It is replaced by the message's ReadTimeout when the
            // body is a TTL-style reflash message.
            int timeout = 5000;

            // SourceId is zero unless SetSourceId was called beforehand.
            packet.SetSourceId(SourceId);
            packet.SetTargetId(TargetId);
            packet.LayerShouldPassAllRxThrough = true;

            Log.Debug("Tx. Data");

            Layer.Transmit(packet);

            // The wait is chosen after transmitting because it affects only how long the receive
            // step blocks.
            if (packet.MessageBody is TTLStyleReflashMessage message)
            {
                timeout = message.ReadTimeout;
            }

            if (Layer.ReceiveQueue.TryTake(out var response, timeout))
            {
                Log.Debug("Response Received.");
                byte[] dataBytes;

                // A pass-through reply can be a bare byte array rather than a wrapped message.
                if (response.MessageBody is byte[] responseBytes)
                {
                    dataBytes = responseBytes;
                }
                else if (response.MessageBody is TTLStyleReflashMessage responseMessage)
                {
                    dataBytes = responseMessage.DataOut;
                }
                else
                {
                    dataBytes = null;
                }

                return new DataManagerResponse {Data = dataBytes, MivotoStatus = dataBytes != null ? MIVOTOStatusType.DataOK : MIVOTOStatusType.DataBAD};
            }

            return new DataManagerResponse();
        }
    }
}
