using MIVOTO.Core.Data.J1939;
using System.ComponentModel;
using MIVOTO.Core.Extensions;
using System;

namespace MIVOTO.J1939
{
    public class Acknowledgement
    { 
        /// <summary>
        /// Control byte for ACK
        /// </summary>
        [DefaultValue(ControlByte.TakeNoAction)]
        public enum ControlByte : int
        {
            ACK = 0x00,
            NACK = 0x01,
            AccessDenied = 0x02,
            CannotRespond = 0x03,
            TakeNoAction = 0xFF
        }

        /// <summary>
        /// Constructor with message elements 
        /// </summary>
        /// <param name="cByte">Acknowledgement control byte</param>
        /// <param name="pgn">PGN of the request message</param>
        /// <param name="address">Request target address</param>
        public Acknowledgement(ControlByte cByte, uint pgn, byte address)
        {
            Control = cByte;
            PgnOfRequest = pgn;
            AddressOf = address;
        }
        /// <summary>
        /// Acknowledgement control byte
        /// </summary>
        public ControlByte Control { get; }

        /// <summary>
        /// PGN of the requested message
        /// </summary>
        public uint PgnOfRequest { get; }

        /// <summary>
        /// Address of the target of the request
        /// </summary>
        public byte AddressOf { get; }

        /// <summary>
        /// This value is 59392, the acknowledgement PGN.
        /// </summary>
        public static uint Pgn
        {
            get { return 0xE800; }
        }
        /// <summary>
        /// Parses a received J1939 message into an Acknowledgement Message.
        /// </summary>
        /// <param name="msg">J1939 Message to be parsed</param>
        /// <returns>Acknowledgement Message Object</returns>
        public static Acknowledgement Parse(J1939RxMsgType msg)
        {
            // A control value outside the enum is still cast and kept as a number, with no
            // exception.
            var cByte = (ControlByte)msg.MsgData[0];
            var address = msg.MsgData[4];
            // The PGN is 3 bytes stored low byte first in bytes 5 to 7; for example, 00 EA 00
            // gives 0xEA00.
            uint pgn = (((uint)msg.MsgData[7] << 16) |
                      ((uint)msg.MsgData[6] << 8) |
                      (uint)msg.MsgData[5]);
           
            return new Acknowledgement(cByte, pgn, address);
        }

       
    }
}
