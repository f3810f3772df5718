/*
 * A plain property bag for hardware and J1939 status values: integer flags plus byte client
 * counts, with no logic or validation of its own.
 */
namespace MIVOTO.RP1210.API
{
    public class RP1210HardwareStatusInfo
    {
        public int HardwareLocated { get; set; }
        public int HardwareInternal { get; set; }
        public int HardwareExternal { get; set; }
        public byte HardwareNumberOfClients { get; set; }
        public int J1939Activated { get; set; }
        public int J1939TrafficDetected { get; set; }
        public int J1939BusOff { get; set; }
        public byte J1939NumberOfClients { get; set; }
    }
}
