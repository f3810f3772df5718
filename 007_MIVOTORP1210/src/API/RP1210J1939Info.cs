/*
 * Describes one selectable J1939 adapter: a vendor's DLL and display names joined with one device
 * and the protocol's baud rates. PreferenceValueString builds an RP1210Preference from device id
 * and DLL name on every read, so DeviceInfo must be set first.
 */
using System.Collections.Generic;

namespace MIVOTO.RP1210.API
{
    public class RP1210J1939Info
    {
        public string DLLName { get; set; }
        public string DLAName { get; set; }
        public string PrettyString { get; set; }

        public string PreferenceValueString
        {
            get
            {
                var readable = new RP1210Preference
                {
                    DeviceId = DeviceInfo.DeviceID,
                    Dll = DLLName
                };

                return readable.ToString();
            }
        }

        public RP1210IniInfoDevice DeviceInfo { get; set; }
        public string RP1210Version { get; set; }
        public string J1939FormatsSupported { get; set; }
        public IEnumerable<string> BaudRates { get; set; }
    }
}
