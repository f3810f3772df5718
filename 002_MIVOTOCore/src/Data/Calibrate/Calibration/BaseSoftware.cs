/*
 * Calibration for base software: an S part number and a compatibility file fill the header, and
 * the code text is serialized as the code element under the configuration root.
 */
using System;
using System.Xml.Serialization;
using MIVOTO.Core.PartNumber;

namespace MIVOTO.Core.Data.Calibrate.Calibration
{
    [XmlRoot("configuration")]
    public class BaseSoftware : MIVOTOCalibration
    {
        /// <summary>
        /// Used by XmlSerializer.
        /// </summary>
        private BaseSoftware() : base(CalibrationEnumType.BaseSw)
        {
        }

        public BaseSoftware(CalibrationPartNumber partNumber, string code, CompatibilityFile compat, string description)
        {
            // Only S part numbers are accepted, and compat must be non-null because its
            // compatibility number goes into the header.
            if (partNumber.NumberType != PartNumberType.S) throw new ArgumentOutOfRangeException("partNumber", "Was expecting an S part number.");
            if (compat == null) throw new ArgumentNullException("compat", "Compatibility cannot be null.");
            SRecordCode = code;
            Header = new CalibrationHeader(partNumber.FullPartNumber, description, compat.CompatibilityNumber);
        }

        [XmlElement("code")]
        public string SRecordCode { get; set; }
    }
}
