/*
 * Turns one regular-expression match over calibration text into a structured expression. The
 * constructor passes the match to Parse, which reads groups by position: group 1 is the variable
 * name, group 2 the unit and group 3 the disable value. Groups 4 and 5 are parallel repeated
 * captures of numbers and their text labels, which become ValuePairs.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace MIVOTO.Core.Data
{
    public class CalibrationValuePair
    {
        public double Value { get; set; }
        public string Text { get; set; }
    }

    public class CalibrationExpression
    {
        public string RawValue { get; set; }
        public string VariableName { get; set; }
        public string Unit { get; set; }
        public double NumericalValue { get; set; }
        public string DisableValue { get; set; }
        public CalibrationValuePair[] ValuePairs { get; set; }

        public CalibrationExpression(Match regexMatch)
        {
            Parse(regexMatch);
        }

        private void Parse(Match regexMatch)
        {
            RawValue = regexMatch.Value;
            VariableName = regexMatch.Groups[1].Value;
            Unit = regexMatch.Groups[2].Value;
            DisableValue = regexMatch.Groups[3].Value;
            var captureCount = regexMatch.Groups[4].Captures.Count;
            var valPairs = new List<CalibrationValuePair>();
            for (var i = 0; i < captureCount; i++)
            {
                double dValue;
                // A group 4 capture that is not a number is dropped together with its label. Group
                // 5 is indexed by the same i, so it needs at least as many captures as group 4, or
                // Captures[i] throws.
                if (double.TryParse(regexMatch.Groups[4].Captures[i].Value, out dValue))
                {
                    valPairs.Add(new CalibrationValuePair()
                    {
                        Text = regexMatch.Groups[5].Captures[i].Value,
                        Value = dValue
                    });
                }
            }
            ValuePairs = valPairs.ToArray();
        }

        /// <summary>
        /// Shows only name and unit, for example "VarName: X  Unit: Y"; value pairs and the disable
        /// value are left out.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("VarName: ");
            sb.Append(VariableName);
            sb.Append("  Unit: ");
            sb.Append(Unit);

            return sb.ToString();
        }
    }
}
