/*
 * Hour and minute pair; fault_t holds two of these for its times.
 */
namespace MIVOTO.Core.Data.Legacy.Enums
{
    public struct fault_time_t
    {
        public ushort hour;
        public ushort minute;
    }
}
