using MIVOTO.Core;
using MIVOTO.RP1210.API;

namespace MIVOTO.RP1210
{
    /// <summary>
    /// The response from the datalink comm manager when finding a suitable adapter
    /// Contains all relevant info (INI Info) about the selected RP1210 DataLink
    /// </summary>
    public class FindRP1210DataLinkAdapterResponse
    {
        public RP1210IniInfoType RP1210Info{ get; set; }
        /// <summary>
        /// Stays Unknown until a caller sets it.
        /// </summary>
        public MIVOTOProtocolType ProtocolType { get; set; } = MIVOTOProtocolType.UNKNOWN;
        public string DllPath { get; set; }

        private string _manufacturer = string.Empty;
        public string Manufacturer
        {
            get => _manufacturer;
            // A null assignment becomes an empty string, so readers never see null here.
            set => _manufacturer = value ?? string.Empty;
        }

        private string _description = string.Empty;
        public string Description
        {
            get => _description;
            set => _description = value ?? string.Empty;
        }

        private string _comPort = string.Empty;
        public string ComPort
        {
            get => _comPort;
            set => _comPort = value ?? string.Empty;
        }

        /// <summary>
        /// Unlike the properties above, SerialNumber can be set to null.
        /// </summary>
        public string SerialNumber { get; set; } = string.Empty;
    }
}
