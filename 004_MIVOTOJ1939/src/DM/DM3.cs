using MIVOTO.Core.Data.J1939;

namespace MIVOTO.J1939.DM
{
    public class DM3
    {
        public static J1939TxMsgType GenerateDM3Request(byte targetAddress, byte sourceAddress)
        {
            // The DM3 PGN is wrapped in a request (PGN 0xEA00) addressed to the target.
            var data = Request.PGNToRequestData(0xFECC);
            return new J1939TxMsgType(0, 0xEA00, 6, targetAddress, sourceAddress, data);
        }
    }
}
