using System;
using System.Linq;

namespace MIVOTO.Core.Data.J1939
{
    public class Request
    {
        /// <summary>
        /// Returns the low 3 bytes of the PGN, low byte first, on any host. For example, 0xEE00
        /// gives 00 EE 00.
        /// </summary>
        public static byte[] PGNToRequestData(UInt32 pgn)
        {
            // Convert the PGN into a byte[]
            var data = BitConverter.GetBytes(pgn);
            // Check to see if we are little Endian
            if (!BitConverter.IsLittleEndian)
            {
                // If we are not, reverse the bytes
                data = data.Reverse().ToArray();
            }
            // Grab the 3 LSBytes and return an array
            return data.Take(3).ToArray();
        }
    }
}
