/*
 * Gives numeric values for two enums and defines a four-byte union that views the same bits as an
 * unsigned integer or a float.
 */
using System;
using System.Runtime.InteropServices;

namespace MIVOTO.Core.Data.Legacy.Enums
{
    public static class lv_action_tExtensions
    {
        public static Byte ToValueByte(this lv_action_t val)
        {
            // The name round trip through Enum.Parse yields the underlying number, and
            // Convert.ToByte throws OverflowException for values above 255.
            return Convert.ToByte((Int32) Enum.Parse(typeof (lv_action_t), val.ToString()));
        }
    }

    public static class lv_cmd_tExtensions
    {
        public static UInt16 ToValueUInt16(this lv_cmd_t val)
        {
            return Convert.ToUInt16((Int32) Enum.Parse(typeof (lv_cmd_t), val.ToString()));
        }
    }

    [StructLayout(LayoutKind.Explicit)]
    public class lv_data_t
    {
        /// <summary>
        /// Both fields start at offset 0, so setting fp to 1.0f makes u32 read 0x3F800000.
        /// </summary>
        [FieldOffset(0)] public uint u32;
        [FieldOffset(0)] public float fp;
    }
}
