/*
 * Value type holding one fault record: usage and active flags, source, type, occurrence count,
 * first and most recent times, and line.
 */
namespace MIVOTO.Core.Data.Legacy.Enums
{
    public struct fault_t
    {
        public bool inUse;
        public bool active;
        public fault_src_t source;
        public fmi_t type;
        public ushort faultCount;
        public fault_time_t firstTime;
        public fault_time_t recentTime;
        public ushort line;
    }
}
