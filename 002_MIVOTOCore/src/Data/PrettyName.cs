/*
 * Display metadata for one variable, keyed by the Var attribute: long and short names, unit,
 * security user level and a sequence number.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    [Serializable]
    public class PrettyName
    {
        [XmlAttribute(AttributeName = "Var")]
        public string VariableName { get; set; }
        [XmlAttribute]
        public string LongName { get; set; }
        [XmlAttribute]
        public string ShortName { get; set; }
        [XmlAttribute]
        public string Unit { get; set; }
        [XmlAttribute]
        public UserLevel Security { get; set; }
        [XmlAttribute]
        public int Sequence { get; set; }
    }
}
