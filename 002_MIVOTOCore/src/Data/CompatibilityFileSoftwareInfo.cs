/*
 * Holds the software's communication protocols and byte order for the compatibility XML. Each
 * protocol is written as its own repeated commProtocol element with no wrapper, and IsLittleEndian
 * starts as true.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    public class CompatibilityFileSoftwareInfo
    {
        #region Public Properties

        [XmlElement("commProtocol", typeof(MIVOTOProtocolType))]
        public List<MIVOTOProtocolType> CommProtocolList
        {
            get => _commProtocolList;
            set => _commProtocolList = value;
        }

        [XmlElement("isLittleEndian")] public bool IsLittleEndian { get; set; } = true;

        #endregion

        #region Private Variables

        private List<MIVOTOProtocolType> _commProtocolList = new List<MIVOTOProtocolType>();

        #endregion
    }
}
