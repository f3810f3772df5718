/*
 * Maps an EngrName XML element with two string attributes, Partial and Assignment.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    [Serializable, XmlRoot(ElementName = "EngrName")]
    public class EngineeringName
    {
        [XmlAttribute]
        public string Partial { get; set; }
        [XmlAttribute]
        public string Assignment { get; set; }
    }
}
