/*
 * Holds gateway session state with no behaviour of its own: outgoing byte chunks, an index, the
 * current message and command, the local target and channel, and flags. DataOut starts as an empty
 * list, while SendData starts null.
 */
using System.Collections.Generic;
using MIVOTO.Core.Data;
using MIVOTO.J1939;

namespace MIVOTO.Comm.J1939.Gateway
{
    public class GatewaySession
    {
        public GatewaySession()
        {
            
        }

        public List<byte[]> DataOut { get; set; } = new List<byte[]>();
        public List<byte[]> SendData { get; set; }
        public bool IsSessionActive { get; set; } = false;
        public int Index { get; set; }
        public GatewayMessage GatewayMsg { get; set; }
        public GatewayCommand GatewayCmd { get; set; }
        public byte LocalTargetId { get; set; }
        public GatewayDataLink LocalChannel { get; set; }
        public bool IsBlockData { get; set; } = false;
        public bool IsLVMsg { get; set; } = false;
    }
}
