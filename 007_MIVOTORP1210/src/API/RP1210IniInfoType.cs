/*
 * Holds one vendor's parsed ini values; version, formats, devices and protocols start empty so
 * callers can enumerate them even for a malformed or skipped vendor. The timestamp weight is
 * read-only outside and is set from text through SetTimeStampWeight.
 */
using System;
using System.Collections.Generic;

namespace MIVOTO.RP1210.API
{
    public class RP1210IniInfoType
    {
        private int _timestampWeight;
        public string DllIniName { get; set; }
        public string Name { get; set; }
        public string MessageString { get; set; }
        public string ErrorString { get; set; }
        public int TimeStampWeight => _timestampWeight;
        public string RP1210Version { get; set; } = string.Empty;
        public string J1939FormatsSupported { get; set; } = string.Empty;
        public IEnumerable<RP1210IniInfoDevice> Devices { get; set; } = new List<RP1210IniInfoDevice>();
        public IEnumerable<RP1210IniInfoProtocol> Protocols { get; set; } = new List<RP1210IniInfoProtocol>();

        public void SetTimeStampWeight(string time)
        {
            try
            {
                _timestampWeight = int.Parse(time);
            }
            catch
            {
                // int.Parse throws on null, empty, non-numeric or overflowing text, and each of
                // these falls back to 1000.
                _timestampWeight = 1000;
            }
        }
    }
}
