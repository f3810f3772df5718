/*
 * Gives a MAPCommand's underlying numeric value as a byte, and throws OverflowException when that
 * value exceeds 255.
 */
using System;

namespace MIVOTO.Core.Data.MAP
{
    public static class MAPCommandExtensions
    {
        public static byte ToValueByte(this MAPCommand val)
        {
            return Convert.ToByte(Enum.Parse(typeof(MAPCommand), val.ToString()));
        }
    }
}
