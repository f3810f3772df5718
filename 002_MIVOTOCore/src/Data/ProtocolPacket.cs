/*
 * Wraps any message body with what a protocol layer needs: a sequence number, target and source
 * addresses that both start at 0xFF, and flags for waiting on a response, passing all received
 * data through and clearing the receive buffer before sending. Status and ErrorString are plain
 * settable properties.
 */
using System;

namespace MIVOTO.Core.Data
{
    public class ProtocolPacket : IProtocolPacket
    {
        private Object _packetBody;
        private UInt32 _targetAddress = 0xFF;
        private byte _sourceAddress = 0xFF;

        public bool WaitForMessageResponse { get; set; } = true;

        public ProtocolPacket(Object packetBody)
        {
            this._packetBody = packetBody;
        }

        public UInt32 PacketSequenceNumber { get; set; }

        public UInt32 TargetAddress
        {
            get { return _targetAddress; }
        }
        public byte SourceAddress
        {
            get { return _sourceAddress; }
        }

        public object MessageBody
        {
            get { return _packetBody; }
            set { _packetBody = value; }
        }

        /// <summary>
        /// Returns the previous source address so a caller can restore it after a temporary change;
        /// SetTargetId returns nothing.
        /// </summary>
        public byte SetSourceId(byte SourceId)
        {
            var old = _sourceAddress;
            _sourceAddress = SourceId;
            return old;
        }

        public void SetTargetId(UInt32 TargetId)
        {
            _targetAddress = TargetId;
        }

        public bool LayerShouldPassAllRxThrough { get; set; }
        public ProtocolPacketStatus Status { get; set; }
        public string ErrorString { get; set; }

        public bool ClearRxBufferBeforeSend { get; set; }

        /// <summary>
        /// With a null body the packet part is empty, so a new packet prints "SA:255 DA:255
        /// Packet:".
        /// </summary>
        public override string ToString()
        {
            return String.Format("SA:{0} DA:{1} Packet:{2}", _sourceAddress, _targetAddress, _packetBody?.ToString() ?? string.Empty);
        }
    }
}
