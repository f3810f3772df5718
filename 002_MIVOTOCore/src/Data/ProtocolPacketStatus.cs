/*
 * Packet outcome; Ok is zero, so a new status reads Ok until it is set otherwise.
 */
namespace MIVOTO.Core.Data
{
    public enum ProtocolPacketStatus
    {
        Ok = 0,
        Error = 1,
        Timeout = 2
    }
}
