/*
 * Holds one received J1939 frame as read-only values set at construction, plus a settable echo
 * flag, and formats the frame as a single log line.
 */
using System;
using System.Text;

namespace MIVOTO.Core.Data.J1939
{
    public class J1939RxMsgType
    {
        // Priority,ID,Extended Pgn(18bits),Pgn(0-7),
        // Destination(Pgn57344,Pgn59904,others=0xff),Source,Timestamp(us),
        // Number of bytes,byte[0-7](8byte Array)
        // 6,0cef3f3f,61183,239,63,63,005457,8,ffffffffffffffff
        private readonly uint _msgID;
        private readonly uint _msgPgn;
        private readonly double _timestamp;
        private readonly byte _msgSource = 0xFF;
        private readonly byte _msgDestination = 0xFF;
        private readonly byte[] _msgData = new byte[] { 0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,0xFF};

        /// <summary>
        /// A blank message keeps the defaults: PGN, ID and timestamp are 0, source and destination
        /// are 0xFF, and the data is eight 0xFF bytes.
        /// </summary>
        public J1939RxMsgType()
        {
            // Nothing passed, blank message object
        }


        public J1939RxMsgType(uint msgID, uint msgPgn, byte msgDest, byte msgSource, double timestamp, byte[] data)
        {
            _msgID = msgID;
            _msgPgn = msgPgn;
            _msgDestination = msgDest;
            _msgSource = msgSource;
            _timestamp = timestamp;
            // The caller's array is stored by reference, so later changes to it show through
            // MsgData, and an array of any length is accepted.
            _msgData = data;
        }

        public UInt32 MsgID
        {
            get { return _msgID; }
        }

        public Double Timestamp
        {
            get { return _timestamp; }
        }

        public UInt32 MsgPgn
        {
            get { return _msgPgn; }
        }

        public Byte MsgSource
        {
            get { return _msgSource; }
        }

        public Byte MsgDestination
        {
            get { return _msgDestination; }
        }

        public Byte[] MsgData
        {
            get { return _msgData; }
        }

        /// <summary>
        /// IsEcho is the only member that can change after construction, and nothing in this class
        /// sets it.
        /// </summary>
        public bool IsEcho { get; set; }

        /// <summary>
        /// Produces space-separated fields. For timestamp 1.5, PGN 0xEA00, source 0x3F, destination
        /// 0xFF and data {1,2}, it gives "Time:1.500000 Echo: False PGN: 0xEA00 Src: 3F Dest: FF
        /// Data: 01-02".
        /// </summary>
        public override string ToString()
        {
            var str = new StringBuilder();

            str.Append("Time:");
            str.Append(Timestamp.ToString("F6"));
            str.Append(" ");

            str.Append("Echo: ");
            str.Append(IsEcho);
            str.Append(" ");

            str.Append("PGN: ");
            str.Append("0x");
            str.Append(MsgPgn.ToString("X"));
            str.Append(" ");

            str.Append("Src: ");
            str.Append(MsgSource.ToString("X2"));
            str.Append(" ");

            str.Append("Dest: ");
            str.Append(MsgDestination.ToString("X2"));
            str.Append(" ");

            str.Append("Data: ");
            // BitConverter.ToString throws on a null array, so a message built with null data
            // cannot be formatted.
            str.Append(BitConverter.ToString(MsgData));

            return str.ToString();
        }
    }
}
