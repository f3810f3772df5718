/*
 * Decodes a raw status byte into a lamp code and a status code, and orders statuses by the status
 * code's weighted rank.
 */
using System;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data.Diagnostics
{
    [Serializable]
    [XmlRoot]
    public class Status : IComparable
    {
        [XmlElement]
        public LampCode LampCode
        {
            get
            {
                return _lampCode;
            }

            set
            {
                _lampCode = value;
            }
        }

        [XmlElement]
        public StatusCode StatusCode
        {
            get
            {
                return _statusCode;
            }

            set
            {
                _statusCode = value;
            }
        }

        /// <summary>
        /// Leaves the field defaults in place: status Inactive and lamp code 0.
        /// </summary>
        public Status()
        {
        }

        public Status(ushort rawData)
        {
            _rawData = rawData;
            Parse();
        }

        private void Parse()
        {
            // Bits 4 to 7 give the lamp code and bits 0 to 3 the status code, so raw 0x25 gives
            // lamp 2 and ActivePending.
            _lampCode = new LampCode((_rawData & 0XF0) >> 4);
            _statusCode = new StatusCode(_rawData & 0x0F);
        }

        public int CompareTo(object obj)
        {
            // A null or non-Status argument falls through to the ArgumentException.
            var s = obj as Status;
            if (s != null)
            {
                return StatusCode.CompareTo(s.StatusCode);
            }

            throw new ArgumentException("Parameter 'obj' must be of type MIVOTO.Datalink.Diagnostic.Status");
        }

        public override string ToString()
        {
            return StatusCode.ToString();
        }

        private ushort _rawData;
        private StatusCode _statusCode = new StatusCode();
        private StatusCode _statusCodePrevious = new StatusCode();
        private LampCode _lampCode = new LampCode();
    }
}
