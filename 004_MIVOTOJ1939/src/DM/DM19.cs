using System.Linq;
using System.Text;
using MIVOTO.Core.Data.J1939;

namespace MIVOTO.J1939.DM
{
    /// <summary>
    /// The DM 19.
    /// </summary>
    public class DM19
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DM19"/> class.
        /// </summary>
        /// <param name="cvn">
        /// The cvn.
        /// </param>
        /// <param name="calId">
        /// The cal id.
        /// </param>
        public DM19(uint cvn, string calId)
        {
            CVN = cvn;
            CalID = calId;
        }

        /// <summary>
        /// Gets the Parameter Group Number
        /// </summary>
        /// <value>
        /// The pgn.
        /// </value>
        public static uint Pgn
        {
            get
            {
                return 0xd300;
            }
        }

        /// <summary>
        /// Gets or sets CVN.
        /// </summary>
        public uint CVN { get; set; }

        /// <summary>
        /// Gets or sets CalID.
        /// </summary>
        public string CalID { get; set; }

        /// <summary>
        /// The generate request.
        /// </summary>
        /// <param name="targetAddress">
        /// The target address.
        /// </param>
        /// <param name="sourceAddress">
        /// The source address.
        /// </param>
        /// <returns>
        /// The <see cref="J1939TxMsgType"/>.
        /// </returns>
        public static J1939TxMsgType GenerateRequest(byte targetAddress, byte sourceAddress)
        {
            return Request.GenerateRequest(targetAddress, sourceAddress, Pgn);
        }

        public static DM19 Parse(J1939RxMsgType msg)
        {
            // The CVN is 4 bytes little-endian. The calibration ID follows as single-byte
            // characters and ends at the first zero byte or at the end of the data.
            var cvn = msg.MsgData[0] | msg.MsgData[1] << 8 | msg.MsgData[2] << 16 | msg.MsgData[3] << 24;
            var sb = new StringBuilder();
            foreach (var item in msg.MsgData.Skip(4).ToList())
            {
                if (item == 0x00)
                {
                    break;
                }
                // Each byte maps straight to a char, so values above 0x7F become Latin-1 code
                // points rather than UTF-8.
                sb.Append((char)item);
            }

            var calId = sb.ToString();
            return new DM19((uint)cvn, calId);
        }
    }
}
