/*
 * Immutable calibration part number that packs product into bits 21-31, a modified flag into bit
 * 20, variant into bits 6-18 and revision into bits 0-5 of a 32-bit value. It prints as a type
 * letter followed by zero-padded fields, such as S0012-00345-006M. The constructor range-checks
 * every field and the type, then derives both ValueAsUInt and FullPartNumber, so a new instance
 * holds the two in step. The Set methods and both Parse overloads all go through that constructor
 * and return new instances. Equality and hashing use the printed text.
 */
using System;
using System.Text.RegularExpressions;

namespace MIVOTO.Core.PartNumber
{
    public class CalibrationPartNumber : PartNumber, IEquatable<CalibrationPartNumber>
    {
        /// <summary>
        /// Each limit is the largest value its bit field holds: 11 bits for product, 13 for variant
        /// and 6 for revision.
        /// </summary>
        public const int MAX_PRODUCT = 2047;
        public const int MAX_VARIANT = 8191;
        public const int MAX_REVISION = 63;

        /// <summary>
        /// Variant ends at bit 18 and the modified flag sits at bit 20, so bit 19 is always zero in
        /// ValueAsUInt and is ignored by Parse(UInt32).
        /// </summary>
        private const int PRODUCT_BITOFFSET = 21;
        private const int MODIFIED_BITOFFSET = 20;
        private const int VARIANT_BITOFFSET = 6;
        private const int REVISION_BITOFFSET = 0;

        public UInt32 Product { get; private set; }
        public UInt32 Variant { get; private set; }
        public UInt32 Revision { get; private set; }
        public bool IsModified { get; private set; }

        public UInt32 ValueAsUInt { get; private set; }

        public CalibrationPartNumber(UInt32 product, UInt32 variant, UInt32 revision, PartNumberType pnType, bool isModified)
        {
            // Out-of-range fields throw instead of being masked, so the masks in the packing below
            // never alter an accepted value.
            if (product > MAX_PRODUCT || variant > MAX_VARIANT || revision > MAX_REVISION)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Only the five letter types are allowed, which guarantees that
            // GenerateStringFromParts finds a letter during construction.
            if (pnType != PartNumberType.App && pnType != PartNumberType.Base
                && pnType != PartNumberType.Config && pnType != PartNumberType.K && pnType != PartNumberType.S)
            {
                throw new ArgumentOutOfRangeException();
            }

            this.Product = product;
            this.Variant = variant;
            this.Revision = revision;
            this.NumberType = pnType;
            this.IsModified = isModified;

            // Fields are ORed into disjoint bit ranges. For example, product 1, variant 2,
            // revision 3 and modified give (1<<21)|(2<<6)|3|(1<<20) = 2097152+128+3+1048576 =
            // 3145859.
            this.ValueAsUInt = (((this.Product & MAX_PRODUCT) << PRODUCT_BITOFFSET)
                | ((this.Variant & MAX_VARIANT) << VARIANT_BITOFFSET)
                | ((this.Revision & MAX_REVISION) << REVISION_BITOFFSET)
                | (UInt32)((isModified ? 0x01 : 0x00) << MODIFIED_BITOFFSET));


            // FullPartNumber is the base-class property that ToString, Equals and GetHashCode
            // read.
            FullPartNumber = GenerateStringFromParts();
        }

        /// <summary>
        /// Like the other Set methods, this returns a new instance built through the constructor,
        /// leaving this one unchanged and re-running all range and type checks.
        /// </summary>
        public CalibrationPartNumber SetModified(bool isModified)
        {
            return new CalibrationPartNumber(this.Product, this.Variant, this.Revision, this.NumberType, isModified);
        }

        public CalibrationPartNumber SetType(PartNumberType type)
        {
            return new CalibrationPartNumber(this.Product, this.Variant, this.Revision, type, this.IsModified);
        }

        public CalibrationPartNumber SetVariant(UInt32 var)
        {
            return new CalibrationPartNumber(this.Product, var, this.Revision, this.NumberType, this.IsModified);
        }

        /// <summary>
        /// Convert.ToUInt32 throws FormatException for non-numeric text and OverflowException for
        /// negative or too-large numbers; a null string converts to 0.
        /// </summary>
        public CalibrationPartNumber SetVariant(String var)
        {
            UInt32 newVar = Convert.ToUInt32(var);
            return new CalibrationPartNumber(this.Product, newVar, this.Revision, this.NumberType, this.IsModified);
        }

        public CalibrationPartNumber SetRevision(UInt32 rev)
        {
            return new CalibrationPartNumber(this.Product, this.Variant, rev, this.NumberType, this.IsModified);
        }

        public CalibrationPartNumber SetRevision(String rev)
        {
            UInt32 newRev = Convert.ToUInt32(rev);
            return new CalibrationPartNumber(this.Product, this.Variant, newRev, this.NumberType, this.IsModified);
        }

        public CalibrationPartNumber SetProduct(UInt32 prod)
        {
            return new CalibrationPartNumber(prod, this.Variant, this.Revision, this.NumberType, this.IsModified);
        }

        public CalibrationPartNumber SetProduct(String prod)
        {
            return new CalibrationPartNumber(Convert.ToUInt32(prod), this.Variant, this.Revision, this.NumberType, this.IsModified);
        }

        public override string ToString()
        {
            return this.FullPartNumber;
        }

        private string GenerateStringFromParts()
        {
            var sb = new System.Text.StringBuilder();

            switch (this.NumberType)
            {
                case PartNumberType.S:
                    sb.Append("S");
                    break;
                case PartNumberType.K:
                    sb.Append("K");
                    break;
                case PartNumberType.Base:
                    sb.Append("B");
                    break;
                case PartNumberType.Config:
                    sb.Append("C");
                    break;
                case PartNumberType.App:
                    sb.Append("A");
                    break;
                default:
                    throw new Exception("Unknown Part Number Type: " + this.NumberType.ToString());
            }

            // This will apply any leading zeros to the P/V/R fields if necessary
            sb.AppendFormat("{0:D4}-{1:D5}-{2:D3}", this.Product, this.Variant, this.Revision);

            // The M suffix follows the padded fields. For example, type S with product 12, variant
            // 345, revision 6 and modified set prints S0012-00345-006M.
            if (this.IsModified)
            {
                sb.Append("M");
            }

            return sb.ToString();
        }


        /// <summary>
        /// Decodes any 32-bit value, because the masks keep every field in range; only an
        /// unsupported pnType can make the constructor throw. For example, 3145859 decodes to
        /// product 1, variant 2, revision 3 and modified, the inverse of the packing in the
        /// constructor.
        /// </summary>
        public static CalibrationPartNumber Parse(UInt32 partNumberAsUint, PartNumberType pnType)
        {
            UInt32 revision = (partNumberAsUint >> REVISION_BITOFFSET) & MAX_REVISION;
            UInt32 variant = (partNumberAsUint >> VARIANT_BITOFFSET) & MAX_VARIANT;
            UInt32 product = (partNumberAsUint >> PRODUCT_BITOFFSET) & MAX_PRODUCT;
            bool isModified = System.Convert.ToBoolean((partNumberAsUint >> MODIFIED_BITOFFSET) & 0x01);


            return new CalibrationPartNumber(product, variant, revision, pnType, isModified);
        }

        public static CalibrationPartNumber Parse(String partNumber)
        {
            // Anchored at both ends: a type letter, then four, five and three digits separated by
            // hyphens, then an optional M.
            const String pattern = @"^([S,K,B,A,C])([0-9]{4})-([0-9]{5})-([0-9]{3})([M]?)$";
            var regex = new Regex(pattern);

            var match = regex.Matches(partNumber);

            if (match.Count == 0 || !match[0].Success)
            {
                throw new ArgumentException("Part number must be formatted as \"[S,K,B,A,C][0-9]{4}-[0-9]{5}-[0-9]{3}\" (e.g. \"S2047-32767-063\")");
            }

            // The switch has no S case, so an S letter keeps this default.
            PartNumberType pnType = PartNumberType.S;
            switch (match[0].Groups[1].Value)
            {
                case "K":
                    pnType = PartNumberType.K;
                    break;
                case "B":
                    pnType = PartNumberType.Base;
                    break;
                case "C":
                    pnType = PartNumberType.Config;
                    break;
                case "A":
                    pnType = PartNumberType.App;
                    break;
            }

            // The digit counts allow values above the field limits, such as product 9999 or
            // variant 99999; the constructor then throws ArgumentOutOfRangeException.
            var product = Convert.ToUInt32(match[0].Groups[2].Value);
            var variant = Convert.ToUInt32(match[0].Groups[3].Value);
            var revision = Convert.ToUInt32(match[0].Groups[4].Value);
            var completeModifier = match[0].Groups[5].Value;

            var isModified = completeModifier == "M";

            return new CalibrationPartNumber(product, variant, revision, pnType, isModified);

        }

        /// <summary>
        /// The printed text already starts with the type letter, so the two tests agree; a null
        /// other throws NullReferenceException.
        /// </summary>
        public bool Equals(CalibrationPartNumber other)
        {
            return other.NumberType == this.NumberType && other.ToString() == this.ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                // For a non-null instance this returns false.
                return base.Equals(obj);
            }

            if (!(obj is CalibrationPartNumber))
            {
                // Any other type throws InvalidCastException instead of returning false.
                throw new InvalidCastException("The 'obj' argument is not a CalibrationPartNumber object.");
            }
            return Equals(obj as CalibrationPartNumber);
        }

        public override int GetHashCode()
        {
            // Hashes the printed text, so objects that are equal under Equals share a hash.
            return this.ToString().GetHashCode();
        }
    }
}
