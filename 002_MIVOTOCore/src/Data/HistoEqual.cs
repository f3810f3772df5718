/*
 * XML histogram spanning several variables, each a HistoEqualVariable with a start and a delta,
 * with shared names, x unit, security level and reference time.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    [Serializable]
    public class HistoEqual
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

        [XmlElement("HistoEqualVariable")]
        public HistoEqualVariable[] HistoEqualVariables { get; set; }
    }
}
