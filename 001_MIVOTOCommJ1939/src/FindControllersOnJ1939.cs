using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MIVOTO.Core;
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.J1939;
using MIVOTO.Core.Data.J1939.Name;

namespace MIVOTO.Comm.J1939
{
    /// <summary>
    /// Asks for Address Claimed, everywhere or at the given addresses, and lists the controllers
    /// that claim an address within the listening window. The tool's own claim is left out.
    /// </summary>
    public class FindControllersOnJ1939 : IFindControllers
    {
        private const int ListenMilliseconds = 1250;

        private readonly IEMPCommunication _comm;
        private readonly BlockingCollection<IProtocolPacket> _rxQueue;

        public FindControllersOnJ1939(IEMPCommunication comm, BlockingCollection<IProtocolPacket> rxQueue)
        {
            _comm = comm;
            _rxQueue = rxQueue;
        }

        public FindControllersResponse FindControllers()
        {
            return FindControllers(null);
        }

        public FindControllersResponse FindControllers(List<uint> targetAddresses)
        {
            while (_rxQueue.TryTake(out _)) { }

            var toolId = (byte)_comm.ToolID;
            var requests = targetAddresses == null || targetAddresses.Count == 0
                ? new[] { J1939NAMEUtilities.GetNAMERequestTxMessage(toolId) }
                : targetAddresses.Select(x => MIVOTO.J1939.Request.GenerateRequest((byte)x, toolId, J1939NAMEUtilities.AddressClaimedPgn)).ToArray();
            foreach (var request in requests)
            {
                _comm.PhysicalLayer.Transmit(new ProtocolPacket(request));
            }

            var found = new Dictionary<byte, MIVOTOComponentInformation>();
            var deadline = DateTime.UtcNow.AddMilliseconds(ListenMilliseconds);
            while (_rxQueue.TryTake(out var packet, Math.Max(0, (int)(deadline - DateTime.UtcNow).TotalMilliseconds)))
            {
                if (packet.MessageBody is J1939RxMsgType rx && rx.MsgPgn == J1939NAMEUtilities.AddressClaimedPgn
                    && rx.MsgSource != toolId && rx.MsgData.Length >= 8)
                {
                    found[rx.MsgSource] = J1939NAMEUtilities.ParseDataToNAME(rx).ToMIVOTOComponentInformation();
                }
            }

            return new FindControllersResponse { Controllers = found.Values.ToList() };
        }
    }
}
