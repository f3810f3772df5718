/*
 * Holds device selection settings, defaulting to device 0, connection string "J1939:Baud=250" and
 * tool address 250.
 */
namespace MIVOTO.RP1210.API
{
    public class RP1210Preference
    {
        public string Dll { get; set; }
        public short DeviceId { get; set; } = 0;
		
        public string ConnectionString { get; set; } = "J1939:Baud=250";
        public byte ToolAddress { get; set; } = 250;

        public override string ToString()
        {
            // For example, Dll "x.dll" with DeviceId 2 gives "x.dll:2"; a null Dll gives ":2".
            return Dll + ":" + DeviceId.ToString();
        }
    }
}
