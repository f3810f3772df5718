/*
 * One histogram bin: its index, plus a text value with a ValueFormat saying how to read it.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    [Serializable]
    public class XBin
    {
        [XmlAttribute]
        public int Index { get; set; }
        [XmlAttribute]
        public ValueFormat Type { get; set; }
        [XmlAttribute]
        public String Value { get; set; }
    }
}
