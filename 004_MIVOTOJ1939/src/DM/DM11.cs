using MIVOTO.Core.Data.J1939;

namespace MIVOTO.J1939.DM
{
    /// <summary>
    /// A new version of the DM11 - Clear DTCs Request
    /// See https://en.wikipedia.org/wiki/Diagnostic_trouble_code#Description_of_DM1,_DM2,_DM3,_DM11
    /// </summary>
    public class DM11
    {
        public static uint Pgn
        {
            get { return 0xFED3; } // = 65235
        }

        /// <summary>
        /// Generates protocol packet with a J1939TxMsgType body
        /// </summary>
        /// <param name="targetAddress">The target address.</param>
        /// <param name="sourceAddress">The source address for tool.</param>
        /// <returns> The <see cref="J1939TxMsgType"/>. </returns>
        public static J1939TxMsgType GenerateDM11Request(byte targetAddress, byte sourceAddress)
        {
            // The DM11 PGN is sent inside a standard request to the given target. Nothing is sent
            // to the global address.
            return Request.GenerateRequest(targetAddress, sourceAddress, Pgn);
        }
    }
}
