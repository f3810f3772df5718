/*
 * Abstract, serializable base for software kits. It stores a part number, written as the pn
 * attribute through a string property that formats on write and parses on read, and a description
 * element. Each derived kit supplies its own NormalizeArrayNames.
 */
using System;

using MIVOTO.Core.PartNumber;

namespace MIVOTO.Core.Data.Calibrate.Calibration
{
    [Serializable]
    public abstract class MivotoSwKit
    {
        [System.Xml.Serialization.XmlIgnore]
        public CalibrationPartNumber PartNumber { get => _partNumber; set => _partNumber = value; }
        [System.Xml.Serialization.XmlAttribute("pn")]
        public string PartNumberAsString
        {
            get => _partNumber.ToString();
            set => _partNumber = CalibrationPartNumber.Parse(value);
        }
        [System.Xml.Serialization.XmlElement("description")]
        public string Description { get => _calDescription; set => _calDescription = value; }

        private CalibrationPartNumber _partNumber;
        private string _calDescription;

        public abstract void NormalizeArrayNames();
    }
}
