/*
 * Maps a controller compatibility number to a CP label. CPInformation builds a fixed table of
 * CPItem entries in its constructor. GetCPNumber returns a caller-supplied starting service id
 * when one is given. Otherwise it asks each item, in table order, whether the hexadecimal
 * compatibility number falls inside one of its ranges, and returns the first matching CP number or
 * an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MIVOTO.Core.Data
{
    public class CPInformation
    {
        private List<CPItem> _cpItems;

        public CPInformation()
        {
            // Order matters because the first item whose ranges contain the number wins. Entries
            // with an empty range string never match, so GetCPNumber can never return CP00 or any
            // other range-less number through lookup.
            _cpItems = new List<CPItem>
            {
                new CPItem("CP00", "", "Invalid Controller Calibration"),
                new CPItem("CP01", "B1000F07-B1001009", "C20/CM20/WP29 Component Controller"),
                new CPItem("CP02", "B1002003-B1002A12", "FIL 11 Fans"),
                new CPItem("CP03", "A1000D09-A1000D12,A1002300-A1002301", "CS20 Mini-Hybrid® System"),
                new CPItem("CP04", "", "uTMC TKn Systems"),
                new CPItem("CP05", "", "uTMC OK Systems"),
                new CPItem("CP06", "A1002208-A1002208", "TMC Mini-Hybrid® Systems (MH8, MH9, MH10)"),
                new CPItem("CP07", "", "TMC Mini-Hybrid® Systems (MH8, MH9, MH10)"),
                new CPItem("CP08", "", "TMC Mini-Hybrid® Systems (MH8, MH9, MH10) with V3 harness"),
                new CPItem("CP09", "", "Basic Diagnostic Mini-Hybrid® Systems"),
                new CPItem("CP10", "", "Gen IV Diagnostics"),
                new CPItem("CP11", "", "TMC 2013 used with C20/F11 Fan Systems (CS20 replacement)"),
                new CPItem("CP12", "", "15\" Fan and other 50A controllers."),
                new CPItem("CP13", "", "TMC2015B used with both FIL and C20/F11 fans"),
                new CPItem("CP14", "", "R20C/R50C/R50L"),
                new CPItem("CP15", "", "TMC2018")
            };
        }

        /// <summary>
        /// CP button text definition
        /// </summary>
        public string GetCPNumber(string startingServiceId, string compatibilityNumber)
        {
            // A non-empty starting service id overrides the lookup even when the compatibility
            // number would match a range.
            if (!string.IsNullOrEmpty(startingServiceId))
            {
                return startingServiceId;
            }

            var item = _cpItems.FirstOrDefault(x => x.IsCompatibilityInRange(compatibilityNumber));
            if (item != null)
            {
                return item.CPNumber;
            }

            // Reached when no range contains the number, which includes a null or empty
            // compatibility number.
            return "";
        }
    }

    public class CPItem
    {
        public string CPNumber { get; }
        public string CompatibilityRange { get; }
        public string Description { get; }

        public CPItem(string cpNumber, string compatibilityRange, string description)
        {
            CPNumber = cpNumber;
            CompatibilityRange = compatibilityRange;
            Description = description;
        }

        /// <summary>
        /// Parses compat as hexadecimal and tests it against each 8-digit pair in
        /// CompatibilityRange, stopping at the first hit. For example, with
        /// "A1000D09-A1000D12,A1002300-A1002301" and compat "A1002300", the first pair fails and
        /// the second gives A1002300 &lt;= target &lt;= A1002301, so the result is true.
        /// </summary>
        public bool IsCompatibilityInRange(string compat)
        {
            bool ret = false;
            if (!string.IsNullOrEmpty(compat) && !string.IsNullOrEmpty(CompatibilityRange))
            {
                // Throws FormatException if compat is not hexadecimal, and OverflowException if
                // its value exceeds eight hex digits.
                uint target = uint.Parse(compat, System.Globalization.NumberStyles.HexNumber);
                // Only uppercase eight-digit pairs joined by a hyphen are recognised; commas and
                // any text outside that pattern are skipped silently.
                MatchCollection compats = Regex.Matches(CompatibilityRange, "(([0-9A-F]{8})-([0-9A-F]{8}))");
                foreach (Match item in compats)
                {
                    // Group 3 is the right-hand bound and group 2 the left-hand bound, and both
                    // are inclusive; a pair written high-to-low can never match.
                    uint compatUpper = uint.Parse(item.Groups[3].Value, System.Globalization.NumberStyles.HexNumber);
                    uint compatLower = uint.Parse(item.Groups[2].Value, System.Globalization.NumberStyles.HexNumber);
                    if (compatUpper >= target && target >= compatLower)
                    {
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }
    }
}
