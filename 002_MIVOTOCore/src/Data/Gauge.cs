/*
 * XML definition of one gauge. Limits, setpoint and variable name are string attributes, while
 * scale, offset, padding and instance number are numeric.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
     [Serializable, XmlRoot("Gauge")]
    public class Gauge
    {
        [XmlAttribute("Name")]
        public string GaugeName { get; set; }
        [XmlAttribute]
        public string MinMetric { get; set; }
        [XmlAttribute]
        public string MaxMetric { get; set; }
        /// <summary>
        /// MinEnglish and MaxEnglish are excluded from XML, so they stay 0 after loading unless
        /// code fills them in.
        /// </summary>
        [XmlIgnore]
        public double MinEnglish { get; set; }
        [XmlIgnore]
        public double MaxEnglish { get; set; }
        [XmlAttribute]
        public string Setpoint { get; set; }
        [XmlAttribute("VarName")]
        public string VariableName { get; set; }
        [XmlAttribute]
        public string Units { get; set; }
        [XmlAttribute]
        public string GaugeType { get; set; }
        [XmlAttribute]
        public int GaugeInstance { get; set; }
        [XmlAttribute]
        public double Scale { get; set; }
        [XmlAttribute]
        public double Offset { get; set; }
        [XmlAttribute]
        public double PadMax { get; set; }
        [XmlAttribute]
        public double PadMin { get; set; }
        /// <summary>
        /// True when any of MinMetric, MaxMetric or Setpoint fails to parse as a number in the
        /// current culture. For example, "0", "100" and "limit*2" give true. A null attribute also
        /// fails TryParse, so a missing value counts as an expression.
        /// </summary>
        public bool IsUsingExpressions
        {
            get
            {
                double minDouble, maxDouble, setpointDouble;
                return !double.TryParse(MinMetric, out minDouble) ||
                    !double.TryParse(MaxMetric, out maxDouble) ||
                    !double.TryParse(Setpoint, out setpointDouble);
            }
        }
    }
}
