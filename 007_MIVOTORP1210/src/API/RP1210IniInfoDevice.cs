/*
 * Holds one device section's values; ParseDevice fills it, with both channel counts defaulting to
 * 1 when absent.
 */
namespace MIVOTO.RP1210.API
{
    public class RP1210IniInfoDevice
    {
        public short DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string DeviceDescription { get; set; }
        public short MultiCANChannels { get; set; }
        public short MultiJ1939Channels { get; set; }
    }
}
