/*
 * Represents a legacy eight-byte message made of a source, an action, a 16-bit command and 32-bit
 * data, with conversions to and from that byte layout.
 */
using System;
using MIVOTO.Core.Data.Legacy.Enums;

namespace MIVOTO.Core.Data.Legacy
{
    public class LabVIEWMessageType
    {
        /// <summary>
        /// The defaults make an unfilled message read as a failed response from LV_SRC_MIN, with
        /// zero data and response waiting on.
        /// </summary>
        public LabVIEWMessageType()
        {
            this.Data = new lv_data_t();

            Source = lv_source_t.LV_SRC_MIN;
            Action = lv_action_t.LV_RSP_FAILED;

            RetryEnable = false;

            WaitForResponse = true;
        }

        public bool WaitForResponse { get; set; }

        // Used to tell the machine weather or not to retry a failed rx
        public bool RetryEnable { get; set; }

        // Legacy Source from the data link
        public lv_source_t Source { get; set; }

        // Legacy Action from the data link
        public lv_action_t Action { get; set; }

        // Legacy Command from the data link
        public lv_cmd_t Command { get; set; }

        // Actual Data from the data link
        public lv_data_t Data { get; set; }

        /// <summary>
        /// Byte 0 is the source and byte 1 the action, and bytes 2-3 hold the command high byte
        /// first. Bytes 4-5 hold the low data word and bytes 6-7 the high data word, each high byte
        /// first. Data 0x12345678 gives bytes 4-7 as 56 78 12 34.
        /// </summary>
        public byte[] ToByteArray()
        {
            var retVal = new byte[8];

            retVal[0] = (byte) Source;
            retVal[1] = (byte) ((byte) Action & 0x00FF);
            retVal[2] = (byte) (((ushort) Command & 0xFF00) >> 8);
            retVal[3] = (byte) ((ushort) Command & 0x00FF);
            retVal[4] = (byte) ((Data.u32 & 0xFF00) >> 8);
            retVal[5] = (byte) (Data.u32 & 0x00FF);
            retVal[6] = (byte) ((Data.u32 & 0xFF000000) >> 24);
            retVal[7] = (byte) ((Data.u32 & 0x00FF0000) >> 16);

            return retVal;
        }

        /// <summary>
        /// Uses the same header as ToByteArray but rearranges the data bytes: byte 4 holds bits
        /// 16-23, byte 5 bits 24-31, byte 6 bits 0-7 and byte 7 bits 8-15. Data 0x12345678 gives 34
        /// 12 78 56.
        /// </summary>
        public byte[] ToByteArrayRotateData()
        {
            var retVal = new byte[8];

            retVal[0] = (byte) Source;
            retVal[1] = (byte) ((byte) Action & 0x00FF);
            retVal[2] = (byte) (((ushort) Command & 0xFF00) >> 8);
            retVal[3] = (byte) ((ushort) Command & 0x00FF);
            retVal[4] = 0x00;
            retVal[5] = 0x00;
            retVal[6] = 0x00;
            retVal[7] = (byte) ((Data.u32 & 0xFF00) >> 8);

            retVal[6] = (byte) (Data.u32 & 0x00FF);
            retVal[5] = (byte) ((Data.u32 & 0xFF000000) >> 24);
            retVal[4] = (byte) ((Data.u32 & 0x00FF0000) >> 16);

            return retVal;
        }

        /// <summary>
        /// This is the inverse of ToByteArray, so 56 78 12 34 in bytes 4-7 gives data 0x12345678.
        /// Buffers longer than eight bytes throw, and shorter ones return the default message
        /// without any byte being read.
        /// </summary>
        public static LabVIEWMessageType FromByteArray(byte[] readBuf)
        {
            if (readBuf.Length > 8)
            {
                throw new ArgumentOutOfRangeException();
            }

            var retVal = new LabVIEWMessageType();

            if (readBuf.Length == 8)
            {
                retVal.Source = (lv_source_t) readBuf[0];
                retVal.Action = (lv_action_t) readBuf[1];
                retVal.Command = (lv_cmd_t) ((readBuf[2] << 8) | (readBuf[3] & 0xff));
                retVal.Data.u32 = ((uint) readBuf[4] << 8) & 0x0000FF00 | ((uint) readBuf[5] & 0x000000FF) |
                                  ((uint) readBuf[6] << 24) & 0xFF000000 | ((uint) readBuf[7] << 16) & 0x00FF0000;
            }

            return retVal;
        }
    }
}
