/*
 * Placement options for adding a layer to a protocol stack: TOP, ABOVE or BELOW.
 */
namespace MIVOTO.Core.Data
{
    public enum ProtocolPosition
    {
        TOP = 0,
        ABOVE = 1,
        BELOW = 2
    }
}
