/*
 * Derives a 16-bit key from a seed by XORing with a constant and then swapping the two bytes; the
 * two methods differ only in that constant. For seed 0x1234, GenerateSecurityKey gives 0x8567
 * after the XOR and 0x6785 after the swap.
 */
namespace MIVOTO.Core.Data
{
    public class SecurityUtility
    {
        public static ushort GenerateSecurityKey(ushort seed)
        {
            var xored = (ushort)(seed ^ 0x9753);
            var lowByteUp = (ushort)((xored & 0xFF) << 8);
            var highByteDown = (ushort)((xored & 0xFF00) >> 8);
            return (ushort)(lowByteUp | highByteDown);
        }

        public static ushort GenerateSecurityKey2(ushort seed)
        {
            var xored = (ushort)(seed ^ 0x68AC);
            var lowByteUp = (ushort)((xored & 0xFF) << 8);
            var highByteDown = (ushort)((xored & 0xFF00) >> 8);
            return (ushort)(lowByteUp | highByteDown);
        }
    }
}
