/*
 * One indexed variable of a HistoIrreg, holding its bin list as repeated XBin elements.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    [Serializable]
    public class HistoIrregVariable
    {
        [XmlAttribute]
        public int Index { get; set; }

        [XmlAttribute]
        public String VariableName { get; set; }

        [XmlElement("XBin")]
        public XBin[] XBins { get; set; }
    }
}
