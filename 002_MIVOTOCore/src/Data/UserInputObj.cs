/*
 * Holds one user entry, serialized as the UserEntry attribute.
 */
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    public class UserInputObj
    {
        [XmlAttribute("UserEntry")]
        public string UserEntry { get; set; }
    }
}
