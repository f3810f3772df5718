/*
 * Holds a fixed table of J1939 signal definitions and turns one physical value into an 8-byte
 * transmit frame. Each record gives a PGN, the signal's start byte and bit width, and the scale
 * and offset that map the physical value to its raw field. ToJ1939TxMsg inverts that mapping,
 * writes the raw bytes into a frame prefilled with 0xFF, and wraps it with the record's PGN and
 * priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIVOTO.Core.Data.J1939;
using MIVOTO.Core.Extensions;

namespace MIVOTO.J1939
{
    public class J1939DataBase
    {
        /// <summary>
        /// DefaultDb returns this same list instance, so records added, removed or edited through
        /// it change the table for every caller.
        /// </summary>
        private static readonly List<J1939DataBaseRecord> _defaultDb = new List<J1939DataBaseRecord>()
        {
            new J1939DataBaseRecord() { Position = 1, ByteLength = 8,  SPN = 986, Scale = 0.4,     Offset = 0d, Units = "%",    PGN =   57344U, Priority = 6,   Acronym = "CM1", Name = "Requested Percent Fan Speed" },
            new J1939DataBaseRecord() { Position = 3, ByteLength = 8,  SPN = 92,  Scale = 1,       Offset = 0d, Units = "%",    PGN =   61443U, Priority = 6,   Acronym = "EEC2", Name = "Engine Percent Load At Current Speed" },
            new J1939DataBaseRecord() { Position = 4, ByteLength = 16, SPN = 190, Scale = 0.125,   Offset = 0d, Units = "rpm",  PGN =   61444U, Priority = 6,   Acronym = "EEC1", Name = "Engine Speed" },  
            new J1939DataBaseRecord() { Position = 1, ByteLength = 8,  SPN = 110, Scale = 1,       Offset = -40d, Units = "C",  PGN =   65262U, Priority = 6,   Acronym = "ET1", Name = "Engine Coolant Temperature" },
            new J1939DataBaseRecord() { Position = 2, ByteLength = 16, SPN = 84,  Scale = 0.00390625, Offset = 0d, Units = "kph",  PGN =   65265U, Priority = 6,   Acronym = "CCVS", Name = "Wheel-Based Vehicle Speed" },
            new J1939DataBaseRecord() { Position = 3, ByteLength = 8,  SPN = 105, Scale = 1,       Offset = -40d, Units = "C",  PGN =   65270U, Priority = 6,   Acronym = "IC1", Name = "Engine Intake Manifold 1 Temp" },
            new J1939DataBaseRecord() { Position = 5, ByteLength = 16,  SPN = 177, Scale = 0.03125,  Offset = -273d, Units= "C",  PGN =   65272U, Priority = 6,   Acronym = "TRF1", Name = "Transmission Oil Temp" },
            new J1939DataBaseRecord() { Position = 2, ByteLength = 8,  SPN = 120, Scale = 1,       Offset = -40d, Units = "C",  PGN =   65275U, Priority = 6,   Acronym = "RF", Name = "Hydraulic Retarder Oil Temp" }

        };

        public static List<J1939DataBaseRecord> DefaultDb
        {
            get { return _defaultDb; }
        }
    }

    public class J1939DataBaseRecord
    {
        public string Acronym { get; set; }
        public byte Position { get; set; }
        /// <summary>
        /// Field width in bits. ToJ1939TxMsg only encodes 8 or 16, and any other value leaves
        /// scaledData empty.
        /// </summary>
        public byte ByteLength { get; set; }
        public string Name { get; set; }
        public ushort SPN { get; set; }
        public double Scale { get; set; }
        public double Offset { get; set; }
        public string Units { get; set; }
        public uint PGN { get; set; }
        public byte Priority { get; set; }


        public J1939TxMsgType ToJ1939TxMsg(byte destination, byte source, double value)
        {
            var txData = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            byte[] scaledData= new byte[0];
            // Inverts physical = raw * Scale + Offset. For example, Engine Speed 1500 rpm gives
            // (1500 - 0) / 0.125 = 12000, and coolant at 90 C gives (90 + 40) / 1 = 130.
            var scaledVal = (value - this.Offset)/this.Scale;
            if (this.ByteLength == 8)
            {
                // Convert.ToByte rounds to the nearest integer and throws OverflowException
                // outside 0..255. On a little-endian host the first byte kept is the value itself,
                // so 130 becomes 0x82.
                scaledData = BitConverter.GetBytes((short)Convert.ToByte(scaledVal)).Take(1).ToArray();
            }
            else if (ByteLength == 16)
            {
                // Convert.ToUInt16 throws OverflowException outside 0..65535. The bytes end up low
                // byte first, so 12000 (0x2EE0) becomes E0 2E.
                scaledData = BitConverter.GetBytes(Convert.ToUInt16(scaledVal));
                if (!BitConverter.IsLittleEndian)
                {
                    scaledData = scaledData.Reverse().ToArray();
                }
            }
                // Position is one-based, and Position - 1 turns it into a zero-based offset for
                // ReplaceSubArray.
                txData = (byte[])txData.ReplaceSubArray(scaledData, Position - 1);
            var j1939Msg = new J1939TxMsgType(0, PGN, Priority, destination, source, txData);

            return j1939Msg;
        }

        public override string ToString()
        {
            return $"{Acronym} -- {Name}";
        }
    }

}
