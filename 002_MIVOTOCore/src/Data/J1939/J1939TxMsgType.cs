/*
 * Describes one J1939 frame to transmit. Priority, PGN and addresses are fixed at construction,
 * and only the payload can be replaced afterwards. ToString renders the frame as tab-separated
 * fields for logging.
 */
using System;
using System.Text;

namespace MIVOTO.Core.Data.J1939
{
    ///<summary>J1939TxMsgType is used to send a J1939 message out the J1939 Data Link</summary>
    public class J1939TxMsgType
    {
        private readonly uint _msgID;
        private readonly uint _msgPgn;
        private byte[] _msgData;
        private readonly byte _priority;
        private readonly byte _msgSource = 0xFF;
        private readonly byte _msgDestination = 0xFF;

        /// <summary>
        /// All six values are taken as given with no range checks, and the data array is kept by
        /// reference. Priority and MsgID are stored, but ToString does not show them.
        /// </summary>
        public J1939TxMsgType(uint msgID, uint msgPgn, byte priority, byte msgDest, byte msgSource, byte[] data)
        {
            _msgID = msgID;
            _msgPgn = msgPgn;
            _priority = priority;
            _msgDestination = msgDest;
            _msgSource = msgSource;
            _msgData = data;
        }

        public uint MsgID
        {
            get { return _msgID; }
        }

        public UInt32 MsgPgn
        {
            get { return _msgPgn; }
        }

        public Byte Priority
        {
            get { return _priority; }
        }

        public byte MsgSource
        {
            get { return _msgSource; }
        }

        public byte MsgDestination
        {
            get { return _msgDestination; }
        }

        public Byte[] MsgData
        {
            get { return _msgData; }
            set { _msgData = value; }
        }

        public override string ToString()
        {
            var str = new StringBuilder();

            str.Append("PGN: ");
            str.Append("0x");
            str.Append(MsgPgn.ToString("X"));
            str.Append("\t");

            str.Append("Src: ");
            str.Append(MsgSource.ToString("X2"));
            str.Append("\t");

            str.Append("Dest: ");
            str.Append(MsgDestination.ToString("X2"));
            str.Append("\t");

            str.Append("Data: ");
            // Bytes print as hyphen-separated hex pairs, so {0x00,0xEE,0x00} appears as 00-EE-00;
            // a null payload makes this call throw.
            str.Append(BitConverter.ToString(MsgData));

            return str.ToString();
        }
    }
}
