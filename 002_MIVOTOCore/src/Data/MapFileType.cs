/*
 * Map file layouts: sixteen-bit and eight-bit Freescale, with sixteen-bit at zero.
 */
namespace MIVOTO.Core.Data
{
    public enum MapFileType
    {
        SixteenBitFreescale = 0,
        EightBitFreescale = 1
    }
}
