/*
 * Parses, builds and steps part numbers in three shapes: a hardware base with an optional revision
 * letter, the current programmed-assembly form (base, P, four-digit variant, revision letter) and
 * the older form (base, PA, two-digit variant). Parse sorts a string with one regex and calls one
 * of two private constructors, which also render the PartNumber strings. CreatePAPartNumber checks
 * its inputs through the VariantType and RevisionType value objects before building a current-form
 * assembly. IncrementRevision and IncrementVariant go back through CreatePAPartNumber, so every
 * built number passes the same checks and each change yields a new Result.
 */
using System;
using CSharpFunctionalExtensions;
using System.Text.RegularExpressions;

namespace MIVOTO.Core.PartNumber
{
    public class ProductPartNumber
    {
        /// <summary>
        /// Holds a variant from 0 to 9999, the values that fit the four-digit D4 field of the
        /// current form.
        /// </summary>
        protected class VariantType : ValueObject<VariantType>
        {
            private readonly int _value;

            private VariantType(int value)
            {
                _value = value;
            }

            public static Result<VariantType> Create(int value)
            {
                if (value < 0)
                    return Result.Failure<VariantType>("Value must not be negative.");

                if (value > 9999)
                    return Result.Failure<VariantType>("Value cannot be greater than 9999");

                return Result.Success(new VariantType(value));
            }

            protected override bool EqualsCore(VariantType other)
            {
                return this._value == other._value;
            }

            protected override int GetHashCodeCore()
            {
                return this._value.GetHashCode();
            }

            /// <summary>
            /// Create(...).Value throws when Create fails, so casting a negative or too large int
            /// throws rather than returning a failure.
            /// </summary>
            public static explicit operator VariantType(int nonNegativeInt)
            {
                return Create(nonNegativeInt).Value;
            }

            public static implicit operator int(VariantType variantType)
            {
                return variantType._value;
            }
        }

        protected class RevisionType : ValueObject<RevisionType>
        {
            private readonly string _value;

            private RevisionType(string value)
            {
                _value = value;
            }

            /// <summary>
            /// Accepts exactly one ASCII letter and stores it upper-cased, so "b" and "B" compare
            /// equal.
            /// </summary>
            public static Result<RevisionType> Create(string value)
            {
                if (string.IsNullOrWhiteSpace(value))
                    return Result.Failure<RevisionType>("Should not be empty.");

                if (!Regex.IsMatch(value, @"^[A-Za-z]{1}$"))
                    return Result.Failure<RevisionType>("Revision must contain a alphabetic letter (A-Z).");

                return Result.Success(new RevisionType(value.ToUpper()));
            }

            protected override bool EqualsCore(RevisionType other)
            {
                return this._value == other._value;
            }

            protected override int GetHashCodeCore()
            {
                return this._value.GetHashCode();
            }

            public static explicit operator RevisionType(string value)
            {
                return Create(value).Value;
            }

            public static implicit operator string(RevisionType value)
            {
                return value._value;
            }
        }

        public enum PartNumberType
        {
            Hardware,
            ProgrammedAssembly
        }

        public string Revision { get; }

        public int Variant { get; }

        public string HardwarePartNumberWithoutRev { get; }

        public string PartNumber { get; }
        public string PartNumberWithoutRevision { get; }

        public PartNumberType Type { get; }

        /// <summary>
        /// Builds a programmed assembly. The older form leaves the revision out of both strings,
        /// e.g. base EXA12345678 with variant 5 gives EXA12345678PA05, while the current form with
        /// variant 12 and revision B gives EXA12345678P0012B and EXA12345678P0012.
        /// </summary>
        private ProductPartNumber(string hardwarePartNumberWithoutRev, string revision, int variant, bool isOldFormat = false)
        {
            HardwarePartNumberWithoutRev = hardwarePartNumberWithoutRev;

            if (isOldFormat)
            {
                PartNumber = $"{hardwarePartNumberWithoutRev}PA{variant:D2}";
                PartNumberWithoutRevision = $"{hardwarePartNumberWithoutRev}PA{variant:D2}";
            }
            else
            {
                PartNumber = $"{hardwarePartNumberWithoutRev}P{variant:D4}{revision}";
                PartNumberWithoutRevision = $"{hardwarePartNumberWithoutRev}P{variant:D4}";
            }

            Revision = revision;
            Variant = variant;
            Type = PartNumberType.ProgrammedAssembly;
        }

        /// <summary>
        /// Builds a hardware number; Variant keeps its default 0 and revision may be empty, e.g.
        /// 1234567890 with C gives 1234567890C.
        /// </summary>
        private ProductPartNumber(string hardwarePartNumberWithoutRev, string revision)
        {
            HardwarePartNumberWithoutRev = hardwarePartNumberWithoutRev;
            PartNumber = hardwarePartNumberWithoutRev + revision;
            PartNumberWithoutRevision = HardwarePartNumberWithoutRev;
            Revision = revision;
            Type = PartNumberType.Hardware;
        }

        /// <summary>
        /// Null or empty input throws instead of failing, and other non-matching text returns a
        /// failed Result. Input is upper-cased first, so lower-case letters are accepted and stored
        /// upper-case.
        /// </summary>
        public static Result<ProductPartNumber> Parse(string partNumber)
        {
            if (string.IsNullOrEmpty(partNumber))
                throw new ArgumentNullException(nameof(partNumber));

            // Group 1 is the base and group 2 the whole assembly suffix. Groups 3 and 4 are PA and
            // its two digits, groups 5 and 6 the four-digit variant and its letter, and group 7 a
            // lone hardware revision letter. A lone trailing P matches group 7, so 1234567890P is
            // hardware with revision P.
            var regex = @"^((?:EX[A|P][0-9]{8})|(?:[0-9]{10}))(?:((?:(PA)([0-9]{2}))|(?:P([0-9]{4})([A-Z])))?|([A-Z])?)$";

            var matches = Regex.Match(partNumber.ToUpper(), regex);


            if (!matches.Success)
                return Result.Failure<ProductPartNumber>("Not a product part number.");


            // Group 2 matches for either assembly form and group 3 only for the PA form, so
            // together they choose among hardware, older and current forms.
            bool isOldFormatProgrammedAssembly = matches.Groups[2].Success;
            bool isCommonProgrammedAssembly = matches.Groups[3].Success;
            string hardwarePartNumberWithoutSuffix = matches.Groups[1].Value;

            if (!isOldFormatProgrammedAssembly)
            {
                string revision = matches.Groups[7].Success && matches.Groups[7].Value != "" ? matches.Groups[7].Value : "";
                return Result.Success(new ProductPartNumber(hardwarePartNumberWithoutSuffix, revision));
            }

            // The older form has no revision letter, so A is assigned, e.g. 1234567890PA07 gives
            // variant 7 and revision A.
            if (isCommonProgrammedAssembly)
            {
                return Result.Success(new ProductPartNumber(
                    hardwarePartNumberWithoutRev: hardwarePartNumberWithoutSuffix,
                    revision: "A",
                    variant: Convert.ToInt32(matches.Groups[4].Value),
                    isOldFormat: true));
            }

            // Current form, e.g. 1234567890P0012B gives variant 12 and revision B.
            return Result.Success(new ProductPartNumber(
                hardwarePartNumberWithoutRev: hardwarePartNumberWithoutSuffix,
                revision: matches.Groups[6].Value,
                variant: Convert.ToInt32(matches.Groups[5].Value),
                isOldFormat: false));
        }

        /// <summary>
        /// All three inputs are validated up front, but errors are reported in the order hardware,
        /// type, variant, revision. Using PartNumberWithoutRevision drops any hardware revision
        /// letter, so 1234567890C, 3 and b give 1234567890P0003B.
        /// </summary>
        public static Result<ProductPartNumber> CreatePAPartNumber(string hardwarePartNumber, int variant, string revision)
        {
            var hardwarePartNumberResult = Parse(hardwarePartNumber);
            var variantResult = VariantType.Create(variant);
            var revisionResult = RevisionType.Create(revision);

            if (hardwarePartNumberResult.IsFailure)
                return Result.Failure<ProductPartNumber>($"{nameof(hardwarePartNumber)}: {hardwarePartNumberResult.Error}");

            if (hardwarePartNumberResult.Value.Type != ProductPartNumber.PartNumberType.Hardware)
                return Result.Failure<ProductPartNumber>("Not a hardware part number.");

            if (variantResult.IsFailure)
                return Result.Failure<ProductPartNumber>($"{variantResult.Error}");

            if (revisionResult.IsFailure)
                return Result.Failure<ProductPartNumber>($"{revisionResult.Error}");


            return Result.Success(new ProductPartNumber(
                hardwarePartNumberWithoutRev: hardwarePartNumberResult.Value.PartNumberWithoutRevision,
                revision: revisionResult.Value,
                variant: variantResult.Value,
                isOldFormat: false));
        }

        /// <summary>
        /// Adds one to the letter's character code, so B becomes C; Z becomes '[', which
        /// RevisionType rejects. Older-form numbers are rebuilt in the current form, e.g.
        /// EXA12345678PA05 becomes EXA12345678P0005B.
        /// </summary>
        public Result<ProductPartNumber> IncrementRevision()
        {
            if (this.Type != PartNumberType.ProgrammedAssembly)
                return Result.Failure<ProductPartNumber>("Only Programmed Assemblies can increment revisions.");

            return CreatePAPartNumber(hardwarePartNumber: this.HardwarePartNumberWithoutRev,
                                      variant: this.Variant,
                                      revision: Convert.ToChar(this.Revision[0] + 1).ToString());
        }

        /// <summary>
        /// Variant 9999 plus one fails the range check. Older-form numbers come back in the current
        /// form, e.g. 1234567890PA05 becomes 1234567890P0006A.
        /// </summary>
        public Result<ProductPartNumber> IncrementVariant()
        {
            if (this.Type != PartNumberType.ProgrammedAssembly)
                return Result.Failure<ProductPartNumber>("Only Programmed Assemblies can increment variants.");

            return CreatePAPartNumber(hardwarePartNumber: this.HardwarePartNumberWithoutRev,
                                      variant: this.Variant + 1,
                                      revision: this.Revision);
        }

        public override string ToString()
        {
            return this.PartNumber;
        }
    }
}
