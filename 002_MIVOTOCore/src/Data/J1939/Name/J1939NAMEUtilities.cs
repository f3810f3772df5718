/*
 * Builds J1939 request frames for address-claim data and unpacks the eight data bytes of a
 * received NAME into a J1939NAME.
 */
using System.Linq;

namespace MIVOTO.Core.Data.J1939.Name
{
    public static class J1939NAMEUtilities
    {
        public const uint AddressClaimedPgn = 0x00EE00;

        /// <summary>Retrieves the NAME request message from the supplied source address</summary>
        /// <param name="sourceAddress">The desired source address to request the NAME</param>
        /// <returns>J1939 Tx Message to request an address claimed</returns>
        public static J1939TxMsgType GetNAMERequestTxMessage(byte sourceAddress)
        {
            // The frame is sent on the J1939 request PGN 0x00EA00 at priority 6 to destination
            // 0xFF, with the supplied address as the frame source. The three data bytes are
            // AddressClaimedPgn written least-significant byte first.
            return new J1939TxMsgType(0, 0x00EA00, 6, 0xFF, sourceAddress, new byte[] { 0x00, 0xEE, 0x00 });
        }
        public static J1939TxMsgType GetExtNAMERequestTxMessage(byte sourceAddress)
        {
            // Uses the same frame shape as the NAME request and differs only in its three-byte
            // payload.
            return new J1939TxMsgType(0, 0x00EA00, 6, 0xFF, sourceAddress, new byte[] { 0xAA, 0xFF, 0x00 });
        }
        public static J1939TxMsgType GetExtNAME2RequestTxMessage(byte sourceAddress)
        {
            return new J1939TxMsgType(0, 0x00EA00, 6, 0xFF, sourceAddress, new byte[] { 0xF8, 0xFF, 0x00 });
        }
        /// <summary>
        /// Reads data[0] through data[7] without a length check, so a payload shorter than eight
        /// bytes throws IndexOutOfRangeException.
        /// </summary>
        public static J1939NAME ParseDataToNAME(J1939RxMsgType rxMsg)
        {
            var data = rxMsg.MsgData;

            //                            LSByte,                 2nd   b,                  MSBbyte,  Remaining bits
            var idNum = data[0] | (uint) (data[1] << 8) | (uint)((data[2] & 0x1F) << 16);

            //                                    2 MSBs of 3rd byte,                 4th byte,               Remaining bitss
            var manCode = (ushort)((data[2] & 0xE0) >> 5 | (ushort)(data[3] << 3));
            // Byte 4 splits into the ECU instance in bits 0-2 and the function instance in bits
            // 3-7, so 0x1A gives ECU instance 2 and function instance 3.
            var ecuInst = (byte)((data[4] & 0x07));
            var functionInstance = (byte)((data[4] & 0xF8) >> 3);

            var function = (byte)(data[5] & 0xFF);

            // Bit 0 of byte 6 is not read, and the vehicle system is taken from its upper seven
            // bits, so 0x41 gives 32.
            var vehicleSystem = (byte)((data[6] & 0xFE) >> 1);
            // Byte 7 holds the vehicle system instance in bits 0-3, the industry group in bits 4-6
            // and the arbitrary-address flag in bit 7, so 0x95 gives instance 5, group 1 and
            // capable true.
            var vehicleSystemInstance = (byte)((data[7] & 0x0F));
            var industryGroup = (byte)((data[7] & 0x70) >> 4);
            var arbitraryAddressCapable = ((data[7] & 0x80) >> 7) == 1;

            return new J1939NAME()
            {
                SourceAddress = rxMsg.MsgSource,
                IdentityNumber = idNum,
                ManufacturerCode = manCode,
                EcuInstance = ecuInst,
                FunctionInstance = functionInstance,
                Function = function,
                VehicleSystem = vehicleSystem,
                VehicleSystemInstance = vehicleSystemInstance,
                IndustryGroup = industryGroup,
                ArbitraryAddressCapable = arbitraryAddressCapable,
            };
        }
    }
}
