using system = System;
using c = MIVOTO.Core.Data;
using xml = System.Xml.Serialization;

namespace MIVOTO.Data.History {

    /// <summary>
    /// CoreItem holds the Item Name and Value at the time of this snapshot.
    /// </summary>
    [system::Serializable]
    [xml::XmlRoot]
    public class CoreItem
    {
        /// <summary>
        /// Name and Value default to empty strings so that ToString never prints null.
        /// </summary>
        [xml::XmlElement] public string Name { get; set; } = "";

        [xml::XmlElement] public string Unit { get; set; }
        [xml::XmlElement] public string Type { get; set; }

        [xml::XmlElement] public string Value { get; set; } = "";

        [xml::XmlElement] public CoreItemCategory Category { get; set; }

        [xml::XmlElement] public c::UserLevel Security { get; set; }

        public override string ToString() {
            return this.Name + " = " + this.Value;
        }
    }
}
