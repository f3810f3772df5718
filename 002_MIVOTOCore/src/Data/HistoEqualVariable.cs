/*
 * One indexed variable of a HistoEqual; its start and delta are typed SimpleData text values
 * rather than numbers.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    [Serializable]
    public class HistoEqualVariable
    {
        [XmlAttribute]
        public int Index { get; set; }
        [XmlAttribute]
        public String VariableName { get; set; }

        [XmlElement]
        public SimpleData Start { get; set; }
        [XmlElement]
        public SimpleData Delta { get; set; }
    }
}
