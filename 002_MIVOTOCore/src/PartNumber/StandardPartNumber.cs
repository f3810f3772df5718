/*
 * Handles only hardware shapes: an EX-prefixed eight-digit number, or a ten-digit number with an
 * optional letter suffix. Each constructor range-checks the number and then calls
 * GenerateStringFromParts. That call sets FullPartNumber and, as a side effect,
 * PartNumberWithoutSuffix, so it must stay last in every constructor. Parse returns null rather
 * than throwing when the text doesn't match.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace MIVOTO.Core.PartNumber
{
    [Obsolete("Use ProductPartNumber instead.")]
    public class StandardPartNumber : PartNumber
    {
        #region Properties

        /// <summary>
        /// Flags if this is an EXA or EXP part.
        /// </summary>
        public bool IsExa { get; private set; }

        /// <summary>
        /// Collective part number with an optional dimension suffix.
        /// </summary>
        public ulong PartNumber { get; private set; }

        /// <summary>
        /// EC / PPA / PA suffixes for Programmed Assemblies.
        /// </summary>
        public string Suffix { get; private set; }

        public string PartNumberWithoutSuffix { get; private set; }

        #endregion Properties

        #region Constructors

        public StandardPartNumber(ulong partNumber)
        {
            // At most ten decimal digits: 9999999999 is the largest accepted value.
            if (partNumber > 9999999999)
                throw new ArgumentOutOfRangeException(nameof(partNumber), "Part number is too large.");

            IsExa = false;
            PartNumber = partNumber;
            Suffix = string.Empty;

            FullPartNumber = GenerateStringFromParts();
        }

        public StandardPartNumber(ulong partNumber, bool isExa)
        {
            // Prefixed parts allow eight digits and unprefixed ones ten.
            if (isExa && partNumber > 99999999)
                throw new ArgumentOutOfRangeException(nameof(partNumber), "PartNumber is too large for EXA part.");

            if (!isExa && partNumber > 9999999999)
                throw new ArgumentOutOfRangeException(nameof(partNumber), "Part Number is too large.");

            IsExa = isExa;
            PartNumber = partNumber;
            Suffix = string.Empty;

            FullPartNumber = GenerateStringFromParts();
        }

        public StandardPartNumber(ulong partNumber, string suffix, bool isExa)
        {
            if (isExa && partNumber > 99999999)
                throw new ArgumentOutOfRangeException();

            if (!isExa && partNumber > 9999999999)
                throw new ArgumentOutOfRangeException();

            if (!Regex.IsMatch(suffix, @"[A-Z|a-z]?"))
                throw new ArgumentException("Suffix must contain a alphabetic letter (A-Z).", nameof(suffix));

            IsExa = isExa;
            PartNumber = partNumber;
            Suffix = suffix;

            FullPartNumber = GenerateStringFromParts();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Matching is anchored and case-sensitive. Group 1 marks the prefixed branch, whose digits
        /// are in group 3. Group 4 marks the ten-digit branch, with the digits in group 5 and the
        /// optional letter in group 6, e.g. 1234567890C gives 1234567890 and suffix C.
        /// </summary>
        public static StandardPartNumber Parse(string partNumber)
        {
            var regexString = new Regex(@"^(?:((EX[A|P])([0-9]{8}))|(([0-9]{10})([A-Z]?)))$");

            var collection = regexString.Matches(partNumber);

            if (collection.Count > 0 && collection[0].Success)
            {
                if (collection[0].Groups[1].Length > 0)
                {
                    var exPart = new StandardPartNumber(Convert.ToUInt64(collection[0].Groups[3].Value), true);
                    // Keeps the parsed EXA or EXP prefix, where the constructor writes EXA.
                    exPart.FullPartNumber = exPart.PartNumberWithoutSuffix = collection[0].Groups[1].Value;
                    return exPart;
                }
                else if (collection[0].Groups[4].Length > 0)
                {
                    return new StandardPartNumber(Convert.ToUInt64(collection[0].Groups[5].Value), collection[0].Groups[6].Value, false);
                }
            }
            return null;
        }

        public override string ToString()
        {
            return FullPartNumber;
        }

        /// <summary>
        /// Writes EXA and eight digits when IsExa is set, else ten digits, e.g. prefixed 12345
        /// gives EXA00012345. The suffix is appended only after PartNumberWithoutSuffix has been
        /// captured.
        /// </summary>
        private string GenerateStringFromParts()
        {
            var stringBuilder = new StringBuilder();

            if (IsExa)
                stringBuilder.Append("EXA");

            stringBuilder.AppendFormat(IsExa ? "{0:D8}" : "{0:D10}", PartNumber);
            PartNumberWithoutSuffix = stringBuilder.ToString();

            if (!string.IsNullOrEmpty(Suffix))
                stringBuilder.Append(Suffix);

            return stringBuilder.ToString();
        }

        #endregion Methods
    }
}
