/*
 * XML records for standalone items. StandAlone names one variable with display names, x unit,
 * reference time and security level. StandAloneAccum has no variable name and carries its value
 * inline as whole and fraction attributes, whereas Accumulator nests these in SplitValue elements.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    [Serializable]
    public class StandAlone
    {
        [XmlAttribute]
        public String VariableName { get; set; }
        [XmlAttribute]
        public string ShortName { get; set; }
        [XmlAttribute]
        public string LongName { get; set; }
        [XmlAttribute]
        public string XUnit { get; set; }
        [XmlAttribute]
        public String ReferenceTime { get; set; }
        [XmlAttribute]
        public UserLevel Security { get; set; }
    }

    [Serializable]
    public class StandAloneAccum
    {
        [XmlAttribute]
        public string LongName { get; set; }
        [XmlAttribute]
        public string ShortName { get; set; }
        [XmlAttribute]
        public String ReferenceTime { get; set; }
        [XmlAttribute]
        public UserLevel Security { get; set; }
        [XmlAttribute]
        public String XUnit { get; set; }
        [XmlAttribute]
        public string Whole { get; set; }
        [XmlAttribute]
        public string Fraction { get; set; }
    }
}
