/*
 * Maps one calibration variable to XML, with its display name, value and description all kept as
 * string attributes.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    [Serializable, XmlRoot]
    public class CalibrationFeature
    {
        [XmlAttribute]
        public string VariableName { get; set; }
        [XmlAttribute]
        public string PrettyName { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
        [XmlAttribute]
        public string Description { get; set; }
    }
}
