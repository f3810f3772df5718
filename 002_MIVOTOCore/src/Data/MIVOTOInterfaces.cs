/*
 * Declares the layered communication contracts. Each IProtocolLayer links to an upper and a lower
 * layer, accepts packets through Transmit and hands received packets out through a blocking
 * ReceiveQueue. IPhysicalLayer adds opening, closing, filtering and buffer flushing to that.
 * IProtocolPacket carries addressing, a body of any type, a sequence number, status and error
 * text, plus flags for waiting on a reply, passing all received data through and clearing the
 * receive buffer before sending. IProtocolStack keeps the ordered list of layers. The remaining
 * interfaces cover block-data address size, compatibility lookup, controller info and memory
 * sessions.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using MIVOTO.Core.Data.Calibrate.Interfaces;
using MIVOTO.Core.Data.Diagnostics;

namespace MIVOTO.Core.Data
{
    public interface IBlockData
    {
        /// <summary>
        /// Takes a DataAddressSize value, either eight-bit or sixteen-bit.
        /// </summary>
        DataAddressSize NativeAddressSize { get; set; }

    }
    public interface ICompatibilityFileHelper
    {
        CompatibilityFile FindCompatibilityFile(string compatibilityNumber);
        CompatibilityFile FindCompatibilityFile(string compatibilityNumber, string baseSoftwarePartNumber);
    }

    public interface IGetControllerInfoHandler
    {
        ControllerInformationObject Execute();
    }

    public interface IPhysicalLayer : IProtocolLayer
    {
        void Initialize();
        void Close();
        void FilterAddress(byte sourceAddress);
        void FilterPGN(uint pgn);
        void SetAllFilterStatesToDiscard();
        void ClearFilters();
        void FlushBuffers();
    }

    public interface IProtocolLayer:System.IDisposable
    {
        IProtocolLayer UpperLayer { get; }
        IProtocolLayer LowerLayer { get; }

        void SetUpperLayer(IProtocolLayer layer);
        void SetLowerLayer(IProtocolLayer layer);
        void Transmit(IProtocolPacket txPacket);
        /// <summary>
        /// The support classes take the next packet from this queue with a timeout and do not match
        /// it to the request they sent.
        /// </summary>
        BlockingCollection<IProtocolPacket> ReceiveQueue { get;  }
    }

    public interface IProtocolPacket
    {
        uint PacketSequenceNumber { get; set; }
        uint TargetAddress { get; }
        byte SourceAddress { get; }
        /// <summary>
        /// Typed as object, so receivers test it with type patterns; bodies seen here include
        /// block-data, LabVIEW, reflash messages and raw byte arrays.
        /// </summary>
        object MessageBody { get; set; }
        byte SetSourceId(byte SourceId);
        void SetTargetId(uint TargetId);

        bool WaitForMessageResponse { get; set; }

        ProtocolPacketStatus Status { get; set; }
        string ErrorString { get; set; }

        /// <summary>
        /// The reflash path sets this before transmitting.
        /// </summary>
        bool LayerShouldPassAllRxThrough { get; set; }
        bool ClearRxBufferBeforeSend { get; set; }

    }

    public interface IProtocolStack
    {
        /// <summary>
        /// The position argument is a ProtocolPosition value: TOP, ABOVE or BELOW.
        /// </summary>
        void AddProtocolLayer(IProtocolLayer layer, ProtocolPosition position, IProtocolLayer existingLayer);
        void RemoveProtocolLayer(IProtocolLayer layer);
        void SwapProtocolLayer(IProtocolLayer oldLayer, IProtocolLayer newLayer);
        void HandleTransmit(IProtocolPacket packet);
        void HandleReceive(IProtocolPacket packet);
        /// <summary>
        /// Layers are held in order in a linked list.
        /// </summary>
        LinkedList<IProtocolLayer> StackMembers { get; }
    }

    public interface IReceiveHandler
    {
        void HandleReceivedPacket(IProtocolPacket packet);
    }

    public interface ISessionUtility
    {
        object GetReadSession(CompatibilitySection compatibilitySection);
        object GetReadSession(CompatibilityFile cf, string memorySection);
        object GetWriteSession(CompatibilitySection compatibilitySection, byte[] writeData);

        /// <summary>
        /// The raw replacement data defaults to null when it is not given.
        /// </summary>
        object GetWriteSession(CompatibilitySection compatibilitySection, List<MIVOTOConvertDataChange> changeList, byte[] rawReplaceData = null);
    }

    public interface ITransmitHandler
    {
        void HandleTransmitRequest(IProtocolPacket txPacket);
        uint NextReceiveSequenceNumber { get; }
        byte ExpectedSourceAddress { get; }
        byte ExpectedDestinationAddress { get; }
        object ReceivedData { get; set; }
    }

}
