/*
 * XML histogram whose variables, each a HistoIrregVariable, list their own bins as XBin elements,
 * with shared names, x unit, security level and reference time.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    [Serializable]
    public class HistoIrreg
    {
        [XmlAttribute]
        public String LongName { get; set; }
        [XmlAttribute]
        public String ShortName { get; set; }
        [XmlAttribute]
        public String XUnit { get; set; }
        [XmlAttribute]
        public UserLevel Security { get; set; }
        [XmlAttribute]
        public String ReferenceTime { get; set; }

        [XmlElement("HistoIrregVariable")]
        public HistoIrregVariable[] HistoIrregVariables { get; set; }
    }
}
