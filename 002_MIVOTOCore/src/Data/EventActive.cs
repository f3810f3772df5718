/*
 * XML shapes for event/active pairs. EventActive nests two EventActiveVariable children along with
 * a reference time and a security level. EventActiveRel holds the same pair as plain element text
 * and is what Relationships reads. EventActiveVariable carries the variable name, display names
 * and x unit for one side.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    [Serializable]
    public class EventActive
    {
        [XmlAttribute]
        public string ReferenceTime { get; set; }
        [XmlElement("Event")]
        public EventActiveVariable Event { get; set; }
        [XmlElement("Active")]
        public EventActiveVariable Active { get; set; }
        [XmlAttribute]
        public UserLevel Security { get; set; }


    }

    [Serializable]
    public class EventActiveRel
    {
        [XmlElement]
        public string Event { get; set; }
        [XmlElement]
        public string Active { get; set; }
    }

    public class EventActiveVariable
    {
        [XmlAttribute]
        public string VariableName { get; set; }
        [XmlAttribute]
        public string LongName { get; set; }
        [XmlAttribute]
        public string ShortName { get; set; }
        [XmlAttribute]
        public string XUnit { get; set; }
    }
}
