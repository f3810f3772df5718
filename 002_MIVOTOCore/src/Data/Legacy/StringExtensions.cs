/*
 * Parses a string into lv_cmd_t by case-sensitive member name or by numeric text; anything else
 * makes Enum.Parse throw.
 */
using MIVOTO.Core.Data.Legacy.Enums;
using System;

namespace MIVOTO.Core.Data.Legacy
{
    public static class StringExtensions
    {
        public static lv_cmd_t ToLabVIEWCmdType(this string val)
        {
            return (lv_cmd_t)Enum.Parse(typeof(lv_cmd_t), val);
        }
    }
}
