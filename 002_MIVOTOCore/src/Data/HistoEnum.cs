/*
 * XML histogram for a single variable whose bins are listed explicitly as XBin elements, plus
 * names, security level and reference time.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    [Serializable]
    public class HistoEnum
    {
        [XmlAttribute]
        public string VariableName { get; set; }
        [XmlAttribute]
        public string LongName { get; set; }
        [XmlAttribute]
        public string ShortName { get; set; }
        [XmlAttribute]
        public UserLevel Security { get; set; }
        [XmlAttribute]
        public string ReferenceTime { get; set; }

        [XmlElement("XBin")]
        public XBin[] XBins { get; set; }
    }
}
