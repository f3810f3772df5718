/*
 * Holds one protocol section: description, protocol string, listed speeds and allowed devices;
 * Speed stays null without speeds.
 */
using System.Collections.Generic;

namespace MIVOTO.RP1210.API
{
    public class RP1210IniInfoProtocol
    {
        public string ProtocolDescription { get; set; }
        public string ProtocolString { get; set; }
        public IEnumerable<string> Speed { get; set; }
        public IEnumerable<RP1210IniInfoDevice> Devices { get; set; }
    }
}
