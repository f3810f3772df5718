/*
 * Holds a configuration's XML description: its part number, user input, name lists, calibration
 * features, gauges, relationships and hat items. Save writes it back out. GetValueExpressions
 * scans text for brace-enclosed expressions and turns each match into a CalibrationExpression.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data.ConfigDef
{
    [XmlRoot]
    public class ConfigurationMetadata
    {
        [XmlElement("UserInput")]
        public UserInputObj UserInput { get; set; }

        [XmlAttribute("ConfigurationNumber")]
        public string PartNumber { get; set; }

        [XmlArray(ElementName = "EngrNames"), XmlArrayItem("EngrName")]
        public List<EngineeringName> EngineeringNames { get; set; }

        [XmlArray]
        public List<PrettyName> PrettyNames { get; set; }

        /// <summary>
        /// Starts as an empty list, so it stays non-null when the XML has no such element, while
        /// the name lists above start null.
        /// </summary>
        [XmlArray]
        public List<CalibrationFeature> CalibrationFeatures { get; set; } = new List<CalibrationFeature>();

        [XmlArray]
        public List<Gauge> Gauges { get; set; } = new List<Gauge>();

        [XmlElement]
        public Relationships Relationships { get; set; }

        [XmlElement]
        public HatItems HatItems { get; set; }

        public void Save(string filePath)
        {
            XmlUtility.SaveAsXml(filePath, XmlUtility.GetXElementFromSerialization<ConfigurationMetadata>(this));
        }

        public static List<CalibrationExpression> GetValueExpressions(string data)
        {
            // Each match is a brace group of comma-separated tokens: "{a[0], b, c-d}" yields
            // groups "a[0]", "b" and "c-d". Pairs of a hyphenated token and a quoted string may
            // optionally follow.
            return Regex.Matches(data, "\\{([\\w\\[\\]]*){1}(?:,\\s*){1}(\\w*){1}(?:,\\s*){1}([\\w-]*){1}(?:(?:,\\s*){1}([\\w-]*){1}(?:,\\s*){1}\"([\\w\\s,]*)\"{1})*?\\}").
                Cast<Match>().Select(m => new CalibrationExpression(m)).ToList();
        }
    }
}
