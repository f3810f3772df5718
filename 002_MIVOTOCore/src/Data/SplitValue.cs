/*
 * A value stored as separate whole and fraction text attributes with an x unit, left unparsed.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    public class SplitValue
    {
        [XmlAttribute]
        public string Whole { get; set; }
        [XmlAttribute]
        public string Fraction { get; set; }
        [XmlAttribute]
        public String XUnit { get; set; }
    }
}
