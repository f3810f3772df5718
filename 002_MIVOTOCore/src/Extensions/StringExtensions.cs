/*
 * String helpers for reading a bracketed index and capping length.
 */
using System;
using System.Text.RegularExpressions;

namespace MIVOTO.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Reads the digits of the first [n], e.g. Temp[12] gives 12, and returns -1 when there is
        /// none; Convert.ToInt16 throws for values above 32767.
        /// </summary>
        public static int GetArrayIndex(this string s)
        {
            int arrayIndex = -1;

            string pattern = @"\[(\d+)\]";
            if (Regex.IsMatch(s, pattern))
            {
                arrayIndex = Convert.ToInt16(Regex.Matches(s, pattern)[0].Groups[1].Value);
            }
            return arrayIndex;
        }

        /// <summary>
        /// Trims the source string to a maximum specified length if it exceeds that length.
        /// </summary>
        /// <param name="source">string to be evaluated for length</param>
        /// <param name="maxLength">maximum desired string length</param>
        /// <returns>source string trimmed to maxlength value</returns>
        public static string LimitLength(this string source, int maxLength)
        {
            // A null source throws here, and a negative maxLength makes Substring throw.
            if (source.Length <= maxLength)
            {
                return source;
            }
            return source.Substring(0, maxLength);
        }
    }
}
