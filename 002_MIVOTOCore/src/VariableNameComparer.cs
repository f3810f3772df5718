/*
 * Compares variable names of the form base[index] as a base name plus an optional integer index,
 * for use as an IEqualityComparer in dictionaries and sets. Equals and GetHashCode split each name
 * the same way: names match when their bases are equal and their indexes parse to the same number.
 */
using System;
using System.Collections.Generic;

namespace MIVOTO.Core
{
    public class VariableNameComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            // Two nulls are equal; a null and a non-null name are not.
            if(x == null || y == null)
            {
                return x == y;
            }

            int baseIndex1 = x.IndexOf('[');
            int baseIndex2 = y.IndexOf('[');
            string base1 = x;
            if(baseIndex1 >= 0)
            {
                base1 = x.Substring(0, baseIndex1);
            }
            string base2 = y;
            if(baseIndex2 >= 0)
            {
                base2 = y.Substring(0, baseIndex2);
            }

            if(base1 != base2)
            {
                return false;
            }

            int indexIndex1 = x.IndexOf(']');
            int indexIndex2 = y.IndexOf(']');

            // With no brackets the length is -1-(-1)-1 = -1, and empty brackets give 0, so both
            // leave the index at -1, which makes x and x[] equal. For x[3], the opening bracket is
            // at 1 and the closing one at 3, giving length 1 and index 3.
            int indexLength1 = indexIndex1 - baseIndex1 - 1;
            int indexLength2 = indexIndex2 - baseIndex2 - 1;

            int index1 = -1;
            int index2 = -1;

            if(indexLength1 > 0)
            {
                // A failed TryParse sets the index to 0, so x[abc] equals x[0] but not x.
                Int32.TryParse(x.Substring(baseIndex1 + 1, indexLength1), out index1);
            }

            if(indexLength2 > 0)
            {
                Int32.TryParse(y.Substring(baseIndex2 + 1, indexLength2), out index2);
            }

            // Indexes compare as numbers, so a[1] and a[01] are equal.
            if(index1 != index2)
            {
                return false;
            }

            return true;
        }

        public int GetHashCode(string obj)
        {
            // Null and empty names both hash to 0.
            if(String.IsNullOrEmpty(obj))
            {
                return 0;
            }

            int indexOfBracket = obj.IndexOf('[');
            string objBase = obj;
            if(indexOfBracket >= 0)
            {
                objBase = obj.Substring(0, indexOfBracket);
            }

            int hashCode = objBase.GetHashCode();

            if(indexOfBracket >= 0)
            {
                int endOfIndexer = obj.IndexOf(']');
                // A '[' without a ']' after it makes this length negative, and Substring throws
                // ArgumentOutOfRangeException, whereas Equals accepts such a name.
                string indexString = obj.Substring(indexOfBracket + 1, endOfIndexer - indexOfBracket - 1);
                int index;
                if(Int32.TryParse(indexString, out index))
                {
                    // For example, a[3] hashes to hash(a)*11+3, and a[03] hashes to the same
                    // value, matching Equals; overflow wraps silently in the default unchecked
                    // context.
                    hashCode = hashCode * 11 + index;
                }
                else if(indexString.Length > 0)
                {
                    // A non-numeric index counts as 0 in Equals and empty brackets as no index,
                    // so they hash the same way.
                    hashCode = hashCode * 11;
                }
            }

            return hashCode;
        }
    }
}
