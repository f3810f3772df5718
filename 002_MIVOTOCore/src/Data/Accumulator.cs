/*
 * Describes one accumulator for XML serialization. Its names, security level and reference time
 * are attributes, and Time and Value are child elements, each split into whole and fraction parts
 * by SplitValue.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    [Serializable]
    public class Accumulator
    {
        [XmlAttribute]
        public String LongName { get; set; }
        [XmlAttribute]
        public String ShortName { get; set; }
        [XmlAttribute]
        public UserLevel Security { get; set; }
        [XmlAttribute]
        public String ReferenceTime { get; set; }
        [XmlElement]
        public SplitValue Time { get; set; }
        [XmlElement]
        public SplitValue Value { get; set; }
    }
}
