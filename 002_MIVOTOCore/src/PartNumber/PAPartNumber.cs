/*
 * Pairs a StandardPartNumber with a variant and a revision, and prints them in one of two forms.
 * The old form is the base plus PA and a two-digit variant. The new form is the base plus P, a
 * four-digit variant and the revision. Parse recognizes either form and returns null when the text
 * matches neither, and the constructor checks its arguments before building FullPartNumber.
 */
using System;
using System.Text.RegularExpressions;

namespace MIVOTO.Core.PartNumber
{
    [Obsolete("Use ProductPartNumber instead.")]
    public class PAPartNumber : PartNumber
    {
        private const string SalesKitPattern = @"(^(EXA)[0-9]{8}[A-Z]{2}[0-9]{2}$)|(^[0-9]{10}[A-Z]{2}[0-9]{2}$)";
        

        public StandardPartNumber BasePartNumber { get; private set; }
        public String Revision { get; private set; }
        public UInt32 Variant { get; private set; }
        public Boolean IsOldFormat { get; private set; }

        public PAPartNumber(StandardPartNumber baseNumber, UInt32 variant, String revision, Boolean isOldFormat)
        {
            // The regex for the proper part number cares about numbers matching up to 9999. 
            // So if we create a product part number, make sure that we do not
            // create one with a value greater than that.
            if (variant > 9999)
            {
                throw new ArgumentOutOfRangeException("variant", "Variant must be between 0 and 9999");
            }

            // The pattern is not anchored, so any revision containing a letter passes, for example
            // A1; a null revision throws ArgumentNullException from Regex before the baseNumber
            // check runs.
            if (!Regex.IsMatch(revision, @"[A-Z|a-z]{1}"))
            {
                throw new ArgumentException("Revision must contain a alphabetic letter (A-Z).", "revision");
            }

            if (baseNumber == null)
            {
                throw new ArgumentNullException("baseNumber", "baseNumber cannot be null");
            }

            BasePartNumber = baseNumber;
            Variant = variant;
            Revision = revision;
            IsOldFormat = isOldFormat;

            FullPartNumber = GetPartNumberStringFromParts();
        }

        public static PAPartNumber Parse(String partNumber)
        {
            // Group 1 is the base: EX followed by A or P and eight digits, or ten digits. Group 3
            // holds the old two-digit variant, and groups 4 and 5 hold the new four-digit variant
            // and revision letter. For example, 1234567890PA05 is the old form with variant 5, and
            // 1234567890P0012B is the new form with variant 12 and revision B.
            var regex = new Regex(@"^((?:EX[A|P][0-9]{8})|(?:[0-9]{10}))((?:PA([0-9]{2}))|(?:P([0-9]{4})([A-Z])))$");

            var match = regex.Matches(partNumber);

            if (match.Count > 0 && match[0].Success)
            {
                var basePn = StandardPartNumber.Parse(match[0].Groups[1].Value);
                // The old form carries no revision letter, so it keeps A.
                String revision = "A";
                UInt32 variant = 0;
                Boolean isOldFormat = false;

                // Group 3 is non-empty only when the PA branch matched.
                if (match[0].Groups[3].Length > 0)
                {
                    isOldFormat = true;
                    variant = Convert.ToUInt32(match[0].Groups[3].Value);
                }
                else
                {
                    variant = Convert.ToUInt32(match[0].Groups[4].Value);
                    revision = match[0].Groups[5].Value;
                }

                return new PAPartNumber(basePn, variant, revision, isOldFormat);
            }

            return null;
        }

        public override string ToString()
        {
            return FullPartNumber;
        }

        private string GetPartNumberStringFromParts()
        {
            var sb = new System.Text.StringBuilder();

            sb.Append(BasePartNumber.PartNumberWithoutSuffix);

            // The old form prints no revision, and D2 only pads. A variant above 99, which the
            // constructor allows, therefore prints more than two digits and no longer matches
            // Parse.
            if (IsOldFormat)
            {
                sb.Append("PA");
                sb.AppendFormat("{0:D2}", Variant);
            }
            else
            {
                sb.Append("P");
                sb.AppendFormat("{0:D4}", Variant);
                sb.Append(Revision);
            }

            return sb.ToString();
        }
    }
}
