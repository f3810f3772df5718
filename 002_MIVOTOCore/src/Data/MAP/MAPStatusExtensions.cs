/*
 * Gives a MAPStatus's underlying numeric value as a UInt16, and throws OverflowException when that
 * value exceeds 65535.
 */
using System;

namespace MIVOTO.Core.Data.MAP
{
    public static class MAPStatusExtensions
    {
        public static UInt16 ToValueUInt16(this MAPStatus val)
        {
            return Convert.ToUInt16(Enum.Parse(typeof(MAPStatus), val.ToString()));
        }
    }
}
