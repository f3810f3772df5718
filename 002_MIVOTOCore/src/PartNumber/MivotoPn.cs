/*
 * Mutable part number that uses the same bit layout as CalibrationPartNumber but lets its fields
 * be changed in place. For the letter types, the constructor decodes the given uint into product,
 * variant, revision and the modified flag, and ProcessPartNumber then rebuilds the uint and the
 * text from those fields. Every setter changes one field, reruns ProcessPartNumber and returns the
 * same object for chaining. Parse(string) classifies text with GetPnType before choosing how to
 * build the instance. Equality compares type and text.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MIVOTO.Core.PartNumber
{
    /// <summary>
    /// Part number that is mutable. Letter types keep packed bits in sync; Std, SalesKit and Exa
    /// carry only the raw value, or, parsed from text that does not fit it, that text.
    /// </summary>
    [Serializable]
    public class MivotoPn : IEquatable<MivotoPn>
    {
        /// <summary>
        /// Anchored only at the start, so trailing text such as A0001-00002-003XYZ still matches;
        /// the lazy optional letter lets text without a letter match with an empty group.
        /// </summary>
        private const string Pattern = @"^([A-Z]??)([0-9]{4}-[0-9]{5}-[0-9]{3})";
        private const string SalesKitPattern = @"(^(EXA)[0-9]{8}[A-Z]{2}[0-9]{2}$)|(^[0-9]{10}[A-Z]{2}[0-9]{2}$)";
        private const string StdPn = @"(^[0-9]{10}$)";
        private const string ExaPn = @"(^(EXA)[0-9]{8}$)";

        /// <summary>
        /// For Std, SalesKit and Exa this is the value itself; for every other type it is
        /// recomputed from the fields below on each change.
        /// </summary>
        private uint _pnUint;
        private MivotoPnType _pnType;
        private uint _product;
        private uint _variant;
        private uint _revision;
        private Boolean _isModified;

        /// <summary>
        /// Built by ProcessPartNumber, except that Parse(string) overwrites it with the input text
        /// for sales-kit text, Exa text and ten-digit numbers above the uint range.
        /// </summary>
        private String _pnString = String.Empty;

        public MivotoPn(uint mivotoPn, MivotoPnType type)
        {
            _pnUint = mivotoPn;
            _pnType = type;

            // Decoding must come before ProcessPartNumber, which rebuilds the uint from the
            // fields; in the other order the fields would still be zero and the value would become
            // 0.
            ParseUint(_pnUint);

            ProcessPartNumber();
        }

        [System.Xml.Serialization.XmlElement]
        public String ValueAsString
        {
            get
            {
                return _pnString;
            }
        }

        public uint ValueAsUint
        {
            get
            {
                return _pnUint;
            }
        }

        public MivotoPnType PartNumberType
        {
            get
            {
                return _pnType;
            }
        }

        public uint ProductCode
        {
            get
            {
                return _product;
            }
        }

        public uint Variant
        {
            get
            {
                return _variant;
            }
        }

        public uint Revision
        {
            get
            {
                return _revision;
            }
        }

        public Boolean IsModified
        {
            get
            {
                return _isModified;
            }
        }

        /// <summary>
        /// Each setter changes one field and reruns ProcessPartNumber. On Std, SalesKit and Exa the
        /// field never reaches the value, and the text is reset to the decimal value, replacing any
        /// text kept by Parse(string).
        /// </summary>
        public MivotoPn SetModified(bool isModified)
        {
            _isModified = isModified;
            ProcessPartNumber();
            return this;
        }

        /// <summary>
        /// Changing the type does not redecode the uint. For example, new MivotoPn(5,
        /// Std).SetType(AppSw) has zero fields and becomes A0000-00000-000 with value 0, while
        /// going from a letter type to Std prints the packed value in decimal.
        /// </summary>
        public MivotoPn SetType(MivotoPnType type)
        {
            _pnType = type;
            ProcessPartNumber();
            return this;
        }

        /// <summary>
        /// There is no range check or masking, so variant must stay within 0-8191; a larger value
        /// carries into the bits above it in the uint while the text shows it in full.
        /// </summary>
        public MivotoPn SetVariant(uint var)
        {
            _variant = var;
            ProcessPartNumber();
            return this;
        }

        /// <summary>
        /// Convert.ToUInt32 throws on non-numeric or negative text; null becomes 0.
        /// </summary>
        public MivotoPn SetVariant(String var)
        {
            _variant = Convert.ToUInt32(var);
            ProcessPartNumber();
            return this;
        }

        public MivotoPn SetRevision(uint rev)
        {
            _revision = rev;
            ProcessPartNumber();
            return this;
        }

        public MivotoPn SetRevision(String rev)
        {
            _revision = Convert.ToUInt32(rev);
            ProcessPartNumber();
            return this;
        }

        public MivotoPn SetProduct(uint prod)
        {
            _product = prod;
            ProcessPartNumber();
            return this;
        }

        public MivotoPn SetProduct(String prod)
        {
            _product = Convert.ToUInt32(prod);
            ProcessPartNumber();
            return this;
        }

        public override string ToString()
        {
            return ValueAsString;
        }

        /// <summary>
        /// Tests run in a fixed order and the first match wins. A string that fits Pattern but
        /// starts with a letter other than A, B, C, K or S matches no case and stays Std. A null
        /// argument throws from Regex.
        /// </summary>
        public static MivotoPnType GetPnType(string mivotoPn)
        {
            MivotoPnType type = MivotoPnType.Std;
            if (Regex.IsMatch(mivotoPn, Pattern))
            {
                var letter = Regex.Matches(mivotoPn, Pattern)[0].Groups[1].Value;
                switch (letter)
                {
                    case "A":
                        type = MivotoPnType.AppSw;
                        break;
                    case "B":
                        type = MivotoPnType.BaseSw;
                        break;
                    case "C":
                        type = MivotoPnType.ConfigSw;
                        break;
                    case "K":
                        type = MivotoPnType.KitSw;
                        break;
                    case "S":
                        type = MivotoPnType.SysKitSw;
                        break;
                    case "":
                        type = MivotoPnType.MissingLetter;
                        break;
                }
            }
            else if (Regex.IsMatch(mivotoPn, SalesKitPattern))
            {
                type = MivotoPnType.SalesKit;
            }
            else if (Regex.IsMatch(mivotoPn, ExaPn))
            {
                type = MivotoPnType.Exa;
            }
            else if (Regex.IsMatch(mivotoPn, StdPn))
            {
                type = MivotoPnType.Std;
            }
            else
            {
                type = MivotoPnType.Invalid;
            }

            return type;
        }

        private void ParseUint(uint pn)
        {
            // Decodes only for letter types, including Invalid and MissingLetter; for Std,
            // SalesKit and Exa the fields stay zero. For example, 3145859 gives revision 3,
            // variant 2, product 1 and modified true.
            if (_pnType != MivotoPnType.Std && _pnType != MivotoPnType.SalesKit && _pnType != MivotoPnType.Exa)
            {
                _revision = (pn & 0x3F);
                _variant = ((pn >> 6) & 0x1FFF);
                _product = (pn >> 21) & 0x7FF;
                _isModified = Convert.ToBoolean((pn >> 20) & 0x1);
            }
        }

        private void ProcessPartNumber()
        {
            if (_pnType != MivotoPnType.Std && _pnType != MivotoPnType.SalesKit && _pnType != MivotoPnType.Exa)
            {
                _pnUint = GenerateUint();
                _pnString = GenerateString();
            }
            else
            {
                // The invariant culture keeps the decimal text free of culture-specific
                // formatting.
                _pnString = _pnUint.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        private uint GenerateUint()
        {
            // Addition matches the bitwise packing only while each field stays within its width.
            return _revision + (_variant << 6) + (_product << 21) + (Convert.ToUInt32(_isModified) << 20);
        }

        private string GenerateString()
        {
            var sb = new System.Text.StringBuilder();
            // MissingLetter and Invalid produce no letter, so the text starts with the product
            // digits.
            sb.Append(GetLetterDesignatorFromType(_pnType));
            sb.Append(_product.ToString("D4"));
            sb.Append("-");
            sb.Append(this._variant.ToString("D5"));
            sb.Append("-");
            sb.Append(this._revision.ToString("D3"));
            if (IsModified)
            {
                sb.Append("M");
            }

            return sb.ToString();
        }

        private String GetLetterDesignatorFromType(MivotoPnType type)
        {
            String pnTypeString;
            switch (type)
            {
                case MivotoPnType.AppSw:
                    pnTypeString = "A";
                    break;

                case MivotoPnType.BaseSw:
                    pnTypeString = "B";
                    break;

                case MivotoPnType.ConfigSw:
                    pnTypeString = "C";
                    break;

                case MivotoPnType.KitSw:
                    pnTypeString = "K";
                    break;

                case MivotoPnType.SysKitSw:
                    pnTypeString = "S";
                    break;

                default:
                    pnTypeString = String.Empty;
                    break;
            }
            return pnTypeString;
        }

        /// <summary>
        /// Returns null only for Invalid; every other type, MissingLetter included, is built
        /// directly from the uint.
        /// </summary>
        public static MivotoPn Parse(uint pnInt, MivotoPnType pnType)
        {
            if(pnType == MivotoPnType.Invalid)
            {
                return null;
            }

            return new MivotoPn(pnInt, pnType);
        }

        /// <summary>
        /// Text classified as Invalid yields an Std instance with value 0 and text 0 rather than
        /// null, unlike Parse(uint).
        /// </summary>
        public static MivotoPn Parse(String pnString)
        {
            MivotoPnType pnType = GetPnType(pnString);

            // Sales-kit and Exa strings do not fit a uint; the result holds value 0 and prints the
            // text it was parsed from.
            if(pnType == MivotoPnType.SalesKit)
            {
                return new MivotoPn(0, MivotoPnType.SalesKit) { _pnString = pnString };
            }

            if (pnType == MivotoPnType.Exa)
            {
                return new MivotoPn(0, MivotoPnType.Exa) { _pnString = pnString };
            }

            // So does a ten-digit number above the uint range.
            if (pnType == MivotoPnType.Std && !uint.TryParse(pnString, out _))
            {
                return new MivotoPn(0, MivotoPnType.Std) { _pnString = pnString };
            }

            if (pnType != MivotoPnType.Invalid)
            {
                // Reached by the letter types, MissingLetter and ten-digit Std text that fits a
                // uint; the type from GetPnType decides whether the constructor decodes the packed
                // value.
                uint pnAsInt = PartNumberToInt(pnString);
                return new MivotoPn(pnAsInt, pnType);
            }

            return new MivotoPn(0, MivotoPnType.Std);
        }

        /// <summary>
        /// Splits on hyphens and underscores; three parts are packed the same way as in
        /// GenerateUint, and anything else is read as a plain decimal number. For example,
        /// A0001-00002-003M gives product 1, variant 2, revision 3 and the M bit, which is 3145859.
        /// </summary>
        private static uint PartNumberToInt(string partNumberString)
        {
            uint mivotoPn;
            var splitPN = partNumberString.Split(new char[] { '-', '_' });

            if (splitPN.Count() == 3)
            {
                uint prodCode;
                if (Regex.IsMatch(partNumberString, Pattern))
                {
                    // The product code is the last four digits, after the letter if there is one.
                    prodCode = Convert.ToUInt32(splitPN[0].Substring(splitPN[0].Length - 4));
                }
                else
                {
                    prodCode = Convert.ToUInt32(splitPN[0]);
                }

                var variant = Convert.ToUInt32(splitPN[1]);
                // Only the first three characters are the revision, which drops a trailing M or
                // any other suffix.
                var revision = Convert.ToUInt32(splitPN[2].Substring(0, 3));

                mivotoPn = revision + (variant << 6) + (prodCode << 21);

                // An M anywhere in the third part sets the modified bit.
                if (splitPN[2].Contains("M"))
                {
                    mivotoPn += 1 << 20;
                }
            }
            else
            {
                // Covers ten-digit Std text; Parse(string) has already handled text above the uint
                // range.
                mivotoPn = Convert.ToUInt32(partNumberString);
            }

            return mivotoPn;
        }

        public bool Equals(MivotoPn other)
        {
            // A null other throws NullReferenceException.
            return other.PartNumberType == this.PartNumberType && other.ToString() == this.ToString();
        }

        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                // Returns false for a non-null instance.
                return base.Equals(obj);
            }

            // Any non-MivotoPn object throws instead of returning false.
            if(!(obj is MivotoPn))
            {
                throw new InvalidCastException("The 'obj' argument is not an MivotoPn object.");
            }
            return Equals(obj as MivotoPn);
        }

        public override int GetHashCode()
        {
            // Hashes the text only; objects that are equal under Equals have equal text, so they
            // share a hash.
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// ParseUint and ProcessPartNumber treat every member except Std, SalesKit and Exa as a
        /// letter type, including Invalid and MissingLetter.
        /// </summary>
        public enum MivotoPnType
        {
            BaseSw,
            ConfigSw,
            AppSw,
            KitSw,
            SysKitSw,
            Std,
            SalesKit,
            Exa,
            Invalid,
            MissingLetter
        }
    }
}
