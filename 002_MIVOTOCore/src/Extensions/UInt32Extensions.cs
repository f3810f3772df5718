/*
 * Formats a value as eight upper-case hex digits, e.g. 255 gives 000000FF.
 */
namespace MIVOTO.Core.Extensions
{
    public static class UInt32Extensions
    {
        public static string ToHexString(this uint value)
        {
            return value.ToString("X8");
        }
    }
}
