/*
 * A value kept as raw text, with a ValueFormat attribute saying how to read it.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    public class SimpleData
    {
        [XmlAttribute]
        public ValueFormat Type { get; set; }
        [XmlAttribute]
        public String Value { get; set; }
    }
}
