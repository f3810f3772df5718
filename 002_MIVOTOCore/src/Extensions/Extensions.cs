/*
 * Small helpers for CSV key-value lines, hour-based time text, fixed-size byte chunking and
 * diagnostic name matching.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MIVOTO.Core.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Writes key, separator, value and a line break. The separator is a comma when
        /// forceUsCulture is set, and otherwise the current culture's list separator.
        /// </summary>
        public static System.Text.StringBuilder AddCsvPair(this System.Text.StringBuilder sb, string key, string value, bool forceUsCulture)
        {
            string culturedListSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

            if (forceUsCulture)
            {
                sb.Append(key);
                sb.Append(",");
                sb.Append(value);
            }
            else
            {
                sb.Append(key);
                sb.Append(culturedListSeparator);
                sb.Append(value);
            }

            sb.AppendLine();

            return sb;
        }

        public static string ToAbsoluteTimeString(this TimeSpan ts)
        {
            // Hours come from TotalHours, so they don't wrap at 24: 26 h 5 min 3 s gives 26:05:03.
            return string.Format("{0:00}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
        }



        /// <summary>
        /// Yields arrays of exactly n bytes and drops a trailing partial chunk, so 10 bytes with n
        /// 4 give two arrays. With n 0, nothing is yielded.
        /// </summary>
        public static IEnumerable<byte[]> TakeEvery(this byte[] source, int n)
        {
            if (source == null) throw new ArgumentNullException("source", "Error in TakeEvery.  Source array cannot be null.");
            if (n < 0) throw new ArgumentOutOfRangeException("n", "Argument n should be non-negative.");
            var buffer = new Queue<byte>(n);
            foreach (var item in source)
            {
                buffer.Enqueue(item);
                if (buffer.Count == n)
                {
                    yield return buffer.Select(m => m).ToArray();
                    buffer.Clear();
                }
            }
        }

        public static string Strip(this string s, params string[] stripItems)
        {
            return stripItems.Aggregate(s, (current, x) => current.Replace(x, ""));
        }

        public static bool IsDiagMatch(this string s, string matchString)
        {
            // Lower-cases the text, cuts it at the first '[', then removes every d_, diag and _ in
            // that order and compares case-sensitively. For example, D_Temp_Sensor[3] becomes
            // tempsensor.
            return s.ToLower().Split('[')[0].Strip(new []{"d_", "diag", "_"}).Equals(matchString);
        }
    }
}
