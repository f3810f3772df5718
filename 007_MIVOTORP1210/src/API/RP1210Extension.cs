/*
 * Turns a short status code into RPStatus by its absolute value; codes that fail to parse or
 * overflow map to RPStatus.Error.
 */
using System;

namespace MIVOTO.RP1210.API
{
    public static class RP1210Extension
    {
        public static RPStatus ToRPStatus(this short value)
        {
            try
            {
                var val = Math.Abs(value).ToString();
                return (RPStatus)Enum.Parse(typeof(RPStatus), val);
            }
            catch (Exception)
            {
                return RPStatus.Error;
            }
        }
    }
}
