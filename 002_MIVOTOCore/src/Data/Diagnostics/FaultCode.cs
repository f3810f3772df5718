/*
 * Splits a 16-bit raw fault word into a primary code from its high byte and a secondary code from
 * its low byte.
 */
using System;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data.Diagnostics
{
    [Serializable]
    [XmlRoot]
    public class FaultCode
    {
        /// <summary>
        /// With no raw word, both codes parse to zero.
        /// </summary>
        public FaultCode()
        {
            SecondaryCode = 0;
            PrimaryCode = 0;
            ParseCodes();
        }

        public FaultCode(ushort rawData)
        {
            SecondaryCode = 0;
            PrimaryCode = 0;
            _rawData = rawData;
            ParseCodes();
        }

        [XmlElement]
        public int PrimaryCode { get; set; }

        [XmlElement]
        public int SecondaryCode { get; set; }

        private void ParseCodes()
        {
            PrimaryCode = (_rawData & 0xFF00) >> 8;
            SecondaryCode = _rawData & 0xFF;
        }

        public override string ToString()
        {
            // Pads each code to two digits, so raw 0x0B03 gives "11--03".
            return $"{PrimaryCode:D2}--{SecondaryCode:D2}";
        }

        private ushort _rawData;
    }
}
