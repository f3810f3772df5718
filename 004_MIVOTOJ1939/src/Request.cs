using MIVOTO.Core.Data.J1939;
using System;
using System.Linq;

namespace MIVOTO.J1939
{
    /// <summary>
    /// Request Message Helper Class to generate J1939 Message
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Converts a uint32 pgn to a 3 bytes to be used in the request data (LSB first)
        /// </summary>
        /// <param name="pgn">pgn to convert to sequence of 3 bytes (LSB)</param>
        /// <returns>Sequence of 3 bytes (LSB) representing the pgn</returns>
        public static byte[] PGNToRequestData(uint pgn)
        {
            // Before taking three bytes, the value is put into little-endian order so the result
            // is low byte first on any host. The top byte of the PGN is dropped.
            var pgnBytes = BitConverter.GetBytes(pgn);
            if (!BitConverter.IsLittleEndian)
            {
                pgnBytes = pgnBytes.Reverse().ToArray();
            }
            // For example, 0xFEF1 becomes F1 FE 00.
            return pgnBytes.Take(3).ToArray();
        }
        /// <summary>
        /// Generates a J1939 Tx Message containing a request for a specific pgn
        /// </summary>
        /// <param name="targetAddress"> address of targeted element</param>
        /// <param name="sourceAddress"> address of source element</param>
        /// <param name="pgn">pgn to convert to sequence of 3 bytes (LSB)</param>
        /// <returns> J1939 Tx Message Type</returns>
        public static J1939TxMsgType GenerateRequest(byte targetAddress, byte sourceAddress,uint pgn)
        {
            var requestData = PGNToRequestData(pgn);
            // 0xEA00 is the Request PGN and is sent at priority 6.
            return new J1939TxMsgType(0x0, 0XEA00, 0x06, targetAddress, sourceAddress, requestData);
        }
    }
}
