/*
 * Base class for part numbers that holds the printed text and the type, both publicly settable,
 * plus a static classifier for part-number text. CalibrationPartNumber and PAPartNumber assign
 * FullPartNumber in their constructors and return it from ToString.
 */
using System;
using System.Text.RegularExpressions;

namespace MIVOTO.Core.PartNumber
{
    public class PartNumber
    {
        /// <summary>
        /// Anchored only at the start, so text with trailing characters still classifies as a
        /// letter type.
        /// </summary>
        private const string Pattern = @"^([A-Z]??)([0-9]{4}-[0-9]{5}-[0-9]{3})";
        private const string SalesKitPattern = @"(^(EXA)[0-9]{8}[A-Z]{2}[0-9]{2}$)|(^[0-9]{10}[A-Z]{2}[0-9]{2}$)";
        private const string StdPn = @"(^[0-9]{10}$)";
        private const string ExaPn = @"(^(EXA)[0-9]{8}$)";

        /// <summary>
        /// Assigning this after construction changes what subclasses print, and the result of
        /// CalibrationPartNumber equality, without updating their numeric fields.
        /// </summary>
        public String FullPartNumber { get; set; }
        public PartNumberType NumberType { get; set; }

        /// <summary>
        /// Same matching order as MivotoPn.GetPnType: letter pattern first, then sales kit, then
        /// Exa, then ten digits, else Invalid.
        /// </summary>
        public static PartNumberType GetPartNumberType(string mivotoPn)
        {
            // Every branch below overwrites this initial value.
            PartNumberType type = PartNumberType.Std;
            if (Regex.IsMatch(mivotoPn, Pattern))
            {
                var letter = Regex.Matches(mivotoPn, Pattern)[0].Groups[1].Value;
                switch (letter)
                {
                    case "A":
                        type = PartNumberType.App;
                        break;
                    case "B":
                        type = PartNumberType.Base;
                        break;
                    case "C":
                        type = PartNumberType.Config;
                        break;
                    case "K":
                        type = PartNumberType.K;
                        break;
                    case "S":
                        type = PartNumberType.S;
                        break;
                    case "":
                        type = PartNumberType.MissingLetter;
                        break;
                    default:
                        // Unlike MivotoPn.GetPnType, a letter other than A, B, C, K or S yields
                        // Invalid here.
                        type = PartNumberType.Invalid;
                        break;
                }
            }
            else if (Regex.IsMatch(mivotoPn, SalesKitPattern))
            {
                // Sales-kit text is tested before Exa; the two cannot overlap, since both patterns
                // are anchored and sales-kit text has four more characters.
                type = PartNumberType.SalesKit;
            }
            else if (Regex.IsMatch(mivotoPn, ExaPn))
            {
                type = PartNumberType.Exa;
            }
            else if (Regex.IsMatch(mivotoPn, StdPn))
            {
                type = PartNumberType.Std;
            }
            else
            {
                type = PartNumberType.Invalid;
            }

            return type;
        }
    }
}
