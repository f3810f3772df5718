/*
 * Converts in both directions between raw controller memory bytes and the typed values that a
 * compatibility section describes. DecodeByteArray passes each section variable through
 * ConvertVariable and ByteArrayRawToString to build a name-to-value dictionary. EncodeByteArray
 * turns a list of named changes into bytes at each variable's offset through ToByteArray and
 * UnscaleValue, then writes a 16-bit checksum over the block into its first two bytes. Byte order
 * is fixed once in the constructor and applies to every multi-byte value and to the checksum. The
 * static string helpers format integers as padded decimal, hex or part-number text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using MIVOTO.Core.Extensions;
using MIVOTO.Core.PartNumber;

namespace MIVOTO.Core.Data
{
   /// <summary>
   /// Class for conversion of MIVOTO variable types.  Conversion of Byte array to variable types and variable types to Byte array for 
   /// serialization.  Takes into account differences in endian orders using isLittleEndian parameter.
   /// </summary>
   public class MIVOTOConvert
   {
      /// <summary>
      /// UnscaleValue uses it to treat scale and offset as exactly 1.0 and 0.0.
      /// </summary>
      const double Epsilon = float.Epsilon;
      /// <summary>
      /// Byte order of this converter, used by ByteArrayRawToString, CalculateBlockChecksum and
      /// ToByteArray.
      /// </summary>
      private bool _isLittleEndian = true;

      #region ctor
      /// <summary>
      /// When this order differs from the host's BitConverter order, decoding, encoding and the
      /// checksum reverse their byte arrays. On a little-endian host, passing true means nothing is
      /// reversed.
      /// </summary>
      public MIVOTOConvert(bool isLittleEndian)
      {
         _isLittleEndian = isLittleEndian;
      }
      #endregion ctor

      /// <summary>
      /// Parses with the invariant culture, so the decimal separator is always '.' whatever the
      /// thread culture. UnscaleValue uses it when scaling applies.
      /// </summary>
      private static double ToDouble(string value)
      {
         return Convert.ToDouble(value, CultureInfo.InvariantCulture);
      }

      #region ToString functions
      /// <summary>
      /// Zero-padded fixed-width decimal: 32-bit values get 10 digits, 16-bit values 5 and bytes 3,
      /// so 1234 gives "0000001234". Negative signed values keep a leading minus sign before the
      /// digits.
      /// </summary>
      public static string ToDecimalString(UInt32 value)
      {
         return value.ToString("D10");
      }
      public static string ToDecimalString(Int32 value)
      {
         return value.ToString("D10");
      }
      public static string ToDecimalString(UInt16 value)
      {
         return value.ToString("D5");
      }
      public static string ToDecimalString(Int16 dataS16)
      {
         return dataS16.ToString("D5");
      }
      public static string ToDecimalString(byte value)
      {
         return value.ToString("D3");
      }
      public static string ToSerialNumberString(UInt32 value)
      {
         return value.ToString("D10");
      }
      /// <summary>
      /// Part-number text comes from MivotoPn for the standard type and from
      /// CalibrationPartNumber.Parse with a PartNumberType for the others. U32Convert chooses among
      /// these helpers by format name.
      /// </summary>
      public static string ToStdPartNumberString(UInt32 value)
      {
         return new MivotoPn(value, MivotoPn.MivotoPnType.Std).ToString();
      }
      public static string ToApplicationPartNumberString(UInt32 value)
      {
         return CalibrationPartNumber.Parse(value, PartNumberType.App).ToString();
      }
      public static string ToConfigurationPartNumberString(UInt32 value)
      {
         return CalibrationPartNumber.Parse(value, PartNumberType.Config).ToString();
      }
      public static string ToSPartNumberString(UInt32 value)
      {
         return CalibrationPartNumber.Parse(value, PartNumberType.S).ToString();
      }
      public static string ToKPartNumberString(UInt32 value)
      {
         return CalibrationPartNumber.Parse(value, PartNumberType.K).ToString();
      }
      public static string ToBasePartNumberString(UInt32 value)
      {
         return CalibrationPartNumber.Parse(value, PartNumberType.Base).ToString();
      }
      /// <summary>
      /// 32-bit hex has 8 digits and no prefix, while the 16-bit overloads add "0x" and 4 digits.
      /// Signed values print their two's-complement bits, so Int32 -1 gives "FFFFFFFF".
      /// </summary>
      public static string ToHexString(UInt32 value)
      {
         return value.ToString("X8");
      }
      public static string ToHexString(Int32 value)
      {
         return value.ToString("X8");
      }
      public static string ToHexString(UInt16 value)
      {
         return "0x" + value.ToString("X4");
      }
      public static string ToHexString(Int16 value)
      {
         return "0x" + value.ToString("X4");
      }
      /// <summary>
      /// The byte overload adds "0x" but no padding, so 5 gives "0x5" and 255 gives "0xFF".
      /// </summary>
      public static string ToHexString(byte value)
      {
         return "0x" + value.ToString("X");
      }
      #endregion ToString functions

      /// <summary>
      /// Convert Byte array into respective basic types based on conversion data type.
      /// </summary>
      /// <param name="dataIn">Raw data Byte array to convert.</param>
      /// <param name="dataType">Data conversion type.</param>
      /// <param name="scale">Scale or Gain to apply to conversion result.</param>
      /// <param name="offset">Offset to apply to conversion result.</param>
      /// <returns>
      /// MIVOTOConvertReturn object containing a Double containing the converted value and a string containing the string of that value.  This can be used in 
      /// conjunction with other functionality to give desired results at runtime.</returns>
      public MIVOTOConvertReturn ByteArrayRawToString(Byte[] dataIn, String dataType, double scale = 1.0, double offset = 0.0)
      {
         // en-US is used only to format the result, so numbers always print with '.' as the
         // decimal separator, e.g. 2.5 gives "2.5".
         CultureInfo usCulture = new CultureInfo("en-US");
         // These defaults are what comes back when dataType matches no case: text "N/A" and number
         // NaN.
         String retString = "N/A";
         double retDouble = Double.NaN;

         // The reversal is done in place on dataIn, so the caller's array ends up reversed too.
         // Index 0 then reads the right value only when the array is exactly the value's width.
         // ConvertVariable passes a fresh copy sized to the variable on each call.
         if (BitConverter.IsLittleEndian != _isLittleEndian && dataType != "string")
         {
            //Reverse byte order; text keeps its order.
            Array.Reverse(dataIn);
         }
         // Type names match case-sensitively, both short names such as "U16" and the "_T" names.
         // Each numeric result is raw * scale + offset, so U16 bytes holding 200 with scale 0.5
         // and offset 10 give 110.
         switch (dataType)
         {
            case "Float":
            case "float":
            case "real32_T":
               retDouble = Convert.ToDouble(BitConverter.ToSingle(dataIn, 0)) * scale + offset;
               retString = retDouble.ToString(usCulture);
               break;
            case "S32":
            case "int32_T":
               retDouble = (BitConverter.ToInt32(dataIn, 0)) * scale + offset;
               retString = retDouble.ToString(usCulture);
               break;
            case "U32":
            case "uint32_T":
               retDouble = (BitConverter.ToUInt32(dataIn, 0)) * scale + offset;
               retString = retDouble.ToString(usCulture);
               break;
            case "U16":
            case "uint16_T":
               retDouble = (BitConverter.ToUInt16(dataIn, 0)) * scale + offset;
               retString = retDouble.ToString(usCulture);
               break;
            case "S16":
            case "int16_T":
               retDouble = (BitConverter.ToInt16(dataIn, 0)) * scale + offset;
               retString = retDouble.ToString(usCulture);
               break;
            case "S8":
            case "int8_T":
               // The byte is read as signed, so 0xFF gives -1 before scale and offset are applied.
               retDouble = ((sbyte)dataIn[0]) * scale + offset;
               retString = retDouble.ToString(usCulture);
               break;
            case "U8":
            case "uint8_T":
               retDouble = dataIn[0] * scale + offset;
               retString = retDouble.ToString(usCulture);
               break;
            // Booleans ignore scale and offset: the number is the raw byte, and the text is "1"
            // for any non-zero byte and "0" otherwise.
            case "bool_t":
            case "boolean_T":
               retDouble = dataIn[0];
               retString = (dataIn[0] != 0) ? "1" : "0";
               break;
            case "string":
               // The whole array is decoded as ASCII and the number stays NaN; trailing zero bytes
               // are removed later by MIVOTOConvertReturn.
               retString = new System.Text.ASCIIEncoding().GetString(dataIn, 0, dataIn.Length);
               break;
         }

         return new MIVOTOConvertReturn(retString, retDouble);
      }

      /// <summary>
      /// Passes NaN as the float argument, which makes the main overload take its string branch for
      /// every data type.
      /// </summary>
      private byte[] ToByteArray(string data, string dataType, double scale = 1.0, double offset = 0.0)
      {
         return ToByteArray(data, float.NaN, dataType, scale, offset);
      }

      /// <summary>
      /// Returns an empty dictionary when the section has no variables. A failing variable does not
      /// stop the loop: it gets one "Error &lt;name&gt;" entry with text "NaN" and number NaN.
      /// Entries already added for it, such as earlier vector elements, stay in the result.
      /// </summary>
      public MIVOTOConvertReturnDictionary DecodeByteArray(byte[] rawData, CompatibilitySection compatSection)
      {
         MIVOTOConvertReturnDictionary retData = new MIVOTOConvertReturnDictionary();
         foreach (var compatVar in compatSection.Variables)
         {
            try
            {
               // ArgumentException covers Array.Copy reading past the end of rawData and
               // Dictionary.Add meeting a name that is already present.
               ConvertVariable(rawData, retData, compatVar, false);
            }
            catch (ArgumentException)
            {
               string errName = "Error " + compatVar.VariableNameRaw;
               MIVOTOConvertReturn val;
               // Only the first failure per raw name is recorded. TryGetValue is the base
               // Dictionary's exact-key lookup, not the name-comparing indexer of
               // MIVOTOConvertReturnDictionary.
               if (!retData.TryGetValue(errName, out val))
               {
                  retData.Add(errName, new MIVOTOConvertReturn("NaN", Double.NaN));
               }
            }
            catch (Exception)
            {
               string errName = "Error " + compatVar.VariableNameRaw;
               MIVOTOConvertReturn val;
               if (!retData.TryGetValue(errName, out val))
               {
                  retData.Add(errName, new MIVOTOConvertReturn("NaN", Double.NaN));
               }
            }
         }
         return retData;
      }

      /// <summary>
      /// Convert raw data bytes to single variable.
      /// </summary>
      /// <param name="rawData">Byte array of raw data bytes</param>
      /// <param name="results">Reference parent returnDictionary, the variable columns are added to it</param>
      /// <param name="compatVar">Compatibility file variable details</param>
      /// <param name="isSingleVariable">Sub element vector type</param>
      private void ConvertVariable(byte[] rawData, MIVOTOConvertReturnDictionary results, CompatibilityVariable compatVar, bool isSingleVariable)
      {
         CultureInfo usCulture = new CultureInfo("en-US");
         MIVOTOConvertReturn resultCell;
         byte[] subVariableByteArray;
         var addressOffset = compatVar.AddressOffset;
         uint indexStart = 0;
         // With isSingleVariable set, the caller has already cut the variable's own bytes out of
         // the block, as EncodeByteArray does for the pad value. Reading therefore starts at 0
         // instead of AddressOffset.
         if (isSingleVariable) { addressOffset = 0; }

         // A VectorLength of 2 or more is treated as an array. A VectorLength of 0 or 1 falls
         // through to the single-value path, which copies Size bytes.
         if (compatVar.VectorLength >= 2)
         {
            // Unit is compared ignoring case, so "String" also takes the text path. That path
            // produces a single entry under the bare variable name.
            if (compatVar.Unit != null && compatVar.Unit.Equals("string", StringComparison.InvariantCultureIgnoreCase))
            {
               // Only VectorLength bytes are copied, one per character. The rest of the buffer
               // stays zero, and MIVOTOConvertReturn trims those trailing NULs.
               subVariableByteArray = new byte[compatVar.TypeSize * compatVar.VectorLength];
               Array.Copy(rawData, addressOffset, subVariableByteArray, 0, compatVar.VectorLength);
               resultCell = ByteArrayRawToString(subVariableByteArray, "string", compatVar.Scale, compatVar.Offset);
               results.Add(compatVar.VariableNameRaw, resultCell);
               return;
            }

            // Element i is read from TypeSize * i + offset, so TypeSize 4 and AddressOffset 8 put
            // element 2 at byte 16. Each element is named with its padded index, e.g. "Var[02]"
            // for a 10-element vector.
            string currentFormat = GetVectorFormatString(compatVar);
            for (var i = 0; i < compatVar.VectorLength; i++)
            {
               subVariableByteArray = new byte[compatVar.TypeSize];
               Array.Copy(rawData, (compatVar.TypeSize * i + addressOffset), subVariableByteArray, 0, compatVar.TypeSize);
               resultCell = ByteArrayRawToString(subVariableByteArray, compatVar.DataType, compatVar.Scale, compatVar.Offset);
               //Assign variable list to parent results.
               StringBuilder builder = new StringBuilder();
               builder.Append(compatVar.VariableNameRaw);
               builder.Append("[");
               builder.Append((i + indexStart).ToString(currentFormat, usCulture));
               builder.Append("]");

               // Dictionary.Add throws on a repeated name, and DecodeByteArray turns that into an
               // error entry.
               results.Add(builder.ToString(), resultCell);
            }
            return;
         }
         //We have a variable
         subVariableByteArray = new byte[compatVar.Size];
         Array.Copy(rawData, addressOffset, subVariableByteArray, 0, compatVar.Size);
         resultCell = ByteArrayRawToString(subVariableByteArray, compatVar.DataType, compatVar.Scale, compatVar.Offset);
         //Assign variable list to parent results.
         results.Add(compatVar.VariableNameRaw, resultCell);
      }

      /// <summary>
      /// Get a formatting string that will be based on the total size of vector or matrix size.
      /// </summary>
      /// <param name="var"></param>
      /// <returns></returns>
      public static string GetVectorFormatString(CompatibilityVariable var)
      {
         string currentFormat = "D"; //Default 1 digit ie: "VAR[0]"... "VAR[9]"
         if (var.VectorLength >= 10) //2 digits ie: "VAR[0]"... "VAR[09]", "VAR[10]" ... "VAR[99]"
            currentFormat = "D2";
         if (var.VectorLength >= 100) //3 digits ie: "VAR[0]"... "VAR[009]", "VAR[010]" ... "VAR[099]", "VAR[100]" ... "VAR[999]"
            currentFormat = "D3";
         return currentFormat;
      }

      /// <summary>
      /// Encode changes to byte array.
      /// </summary>
      /// <param name="changeList">List of changes to apply</param>
      /// <param name="rawData">Raw data to use as the basis for our update operation.</param>
      /// <param name="compatSection">Compat file section</param>
      /// <returns></returns>
      public byte[] EncodeByteArray(List<MIVOTOConvertDataChange> changeList, byte[] rawData, CompatibilitySection compatSection)
      {
         // Without raw data the block is LengthOfData zero bytes. With raw data it is a full copy
         // of rawData, which may be longer than LengthOfData; shorter raw data is rejected.
         byte[] dataToSend = new byte[compatSection.LengthOfData];
         if (rawData != null)
         {
            if (rawData.Length < compatSection.LengthOfData)
            {
               throw new System.DataMisalignedException("Length of raw data read is less than that expected by compatibility section.");
            }

            dataToSend = new byte[rawData.Length];
            Array.Copy(rawData, dataToSend, rawData.Length);
         }

         int blOffset = 0;

         // The pad variable is found by a case-insensitive "_nonzero_pad" suffix on VariableName.
         // Only the first match is used, and only when raw data is given.
         var nzpVariable =
            compatSection.Variables.FirstOrDefault(x => x.VariableName.ToLower().EndsWith("_nonzero_pad"));
         if (nzpVariable != null && rawData != null)
         {
            //Convert the raw data to uint16 for incrementing
            MIVOTOConvertReturnDictionary retData = new MIVOTOConvertReturnDictionary();
            byte[] nzpRaw = new byte[2];
            // Exactly two bytes are taken at the pad's offset and decoded as a single variable, so
            // its DataType and scale decide the number; a stored 7 becomes a change to 8.
            Array.Copy(rawData, nzpVariable.AddressOffset, nzpRaw, 0, 2);
            ConvertVariable(nzpRaw, retData, nzpVariable, true);
            UInt16 incrementedBlockLengthOffset = (UInt16)(retData.First().Value.ValueAsNumber + 1);
            // The entry is appended to the caller's own list, so the caller sees it afterwards.
            // Because it comes last, it is written after, and overrides, any earlier change to the
            // same variable.
            changeList.Add(new MIVOTOConvertDataChange(nzpVariable.VariableName, incrementedBlockLengthOffset.ToString()));
         }


         //Replace array values at offsets.
         foreach (var change in changeList)
         {
            string changeItemVariableName = change.VariableName;
            string vectorIndexString = string.Empty;
            // A name such as "Map[3]" is split into "Map" and "3"; a name without a bracket keeps
            // an empty index string.
            if (change.VariableName.Contains('[')) //trailing parenthesis in changelist for consideration.
            {
               changeItemVariableName = change.VariableName.Substring(0, change.VariableName.IndexOf('['));
               vectorIndexString = change.VariableName.Substring(change.VariableName.IndexOf('[') + 1).TrimEnd(']');
            }
            // A change whose base name matches no variable, or more than one, by exact
            // VariableNameRaw is skipped without error.
            var matchingVar = compatSection.Variables.Where(n => n.VariableNameRaw == changeItemVariableName).ToList();
            if (matchingVar.Count == 1)
            {
               var current = matchingVar.First();
               if (current.VectorLength >= 2)
               {
                  // The index is parsed as Int16. A missing index on a vector variable gives an
                  // empty string, which makes this throw, except on a string vector, whose bare
                  // name is the one decoding gives and which starts at index 0.
                  var index = vectorIndexString == string.Empty && current.Unit?.ToLower() == "string" ? (short)0 : Convert.ToInt16(vectorIndexString);
                  byte[] bytesToReplace;
                  if (current.Unit?.ToLower() == "string")
                  {
                     // The ASCII text is placed at the start of a zeroed buffer of VectorLength
                     // bytes, and that whole buffer is what gets written. A shorter text therefore
                     // leaves zeros after it rather than old characters.
                     var bytesToFill = new byte[current.VectorLength];
                     System.Array.Clear(bytesToFill, 0, bytesToFill.Length);
                     bytesToReplace = ToByteArray(change.ChangeValueAsString, "string", 1.0, 0.0);
                     bytesToFill.ReplaceSubArray(bytesToReplace, 0);
                     bytesToReplace = bytesToFill;
                  }
                  else
                  {
                     bytesToReplace = ToByteArray(change.ChangeValueAsString, current.DataType, current.Scale, current.Offset);
                  }
                  // The write position is TypeSize * index + AddressOffset, with blOffset staying
                  // 0. For example, TypeSize 2, index 3 and AddressOffset 10 give byte 16, and a
                  // string vector starts at AddressOffset.
                  dataToSend.ReplaceSubArray(bytesToReplace, (int)(current.TypeSize * (index + blOffset) + current.AddressOffset));
               }
               else
               {
                  //old way
                  var bytesToReplace = ToByteArray(change.ChangeValueAsString, current.DataType, current.Scale, current.Offset);
                  // A non-vector variable is written at AddressOffset with as many bytes as
                  // ToByteArray produces for its DataType.
                  dataToSend.ReplaceSubArray(bytesToReplace, (int)current.AddressOffset);
               }
            }
         }

         //Calculate checksum
         byte[] calcSum = CalculateBlockChecksum(dataToSend);
         // The checksum is computed last so it covers every change. It overwrites the first two
         // bytes, which lie outside the summed range because summing starts at index 4.
         dataToSend.ReplaceSubArray(calcSum, 0);

         return dataToSend;
      }

      private byte[] CalculateBlockChecksum(byte[] encodedArray)
      {
         // Adds every byte from index 4 onward into a UInt16 that wraps past 65535, inverts all
         // bits and adds 2. Remaining bytes 0x01 and 0x02 sum to 3, ~3 is 0xFFFC, and adding 2
         // gives 0xFFFE, which is emitted as FE FF in little-endian order. A block of 4 bytes or
         // fewer gives 0x0001.
         UInt16 checksum = 0;
         foreach (byte singleByte in encodedArray.Skip(4))
         {
            checksum = (UInt16)(checksum + singleByte);
         }
         checksum = (UInt16)~checksum;
         checksum += 2;

         byte[] ret = BitConverter.GetBytes(checksum);
         if (BitConverter.IsLittleEndian != _isLittleEndian)
         {
            //Reverse byte order
            ret = ret.Reverse().ToArray();
         }

         return ret;
      }

      private byte[] ToByteArray(string dataString, float dataFloat, string dataType, double scale, double offset)
      {
         // A non-NaN float wins over the string. With NaN and a null or empty string, the numeric
         // cases leave retData null and null is returned.
         bool floatNotNan = !float.IsNaN(dataFloat);
         bool stringNotNullOrEmpty = !string.IsNullOrEmpty(dataString);

         byte[] retData = null;
         switch (dataType)
         {
            case "string":
            case "String":
               if (dataString != null)
               {
                  // ASCII encoding turns any character outside 0–127 into '?'.
                  retData = System.Text.Encoding.ASCII.GetBytes(dataString);
               }
               break;

            case "Float":
            case "float":
            case "real32_T":
               if (floatNotNan)
               {
                  // Inverts decoding as (value - offset) / scale, so 110 with scale 0.5 and offset
                  // 10 gives 200.
                  retData = BitConverter.GetBytes((float)((dataFloat - offset) / scale));
               }
               else if (stringNotNullOrEmpty)
               {
                  retData = BitConverter.GetBytes(UnscaleValue<float>(dataString, scale, offset));
               }
               break;
            case "S32":
            case "int32_T":
               if (floatNotNan)
               {
                  // Convert.ToInt32 and the other integer conversions round to the nearest whole
                  // number, ties to even, and throw OverflowException outside the target range.
                  retData = BitConverter.GetBytes(Convert.ToInt32((dataFloat - offset) / scale));
               }
               else if (stringNotNullOrEmpty)
               {
                  retData = BitConverter.GetBytes(UnscaleValue<Int32>(dataString, scale, offset));
               }
               break;
            case "U32":
            case "uint32_T":
               if (floatNotNan)
               {
                  retData = BitConverter.GetBytes(Convert.ToUInt32((dataFloat - offset) / scale));
               }
               else if (stringNotNullOrEmpty)
               {
                  retData = BitConverter.GetBytes(UnscaleValue<UInt32>(dataString, scale, offset));
               }
               break;
            case "U16":
            case "uint16_T":
               if (floatNotNan)
               {
                  retData = BitConverter.GetBytes(Convert.ToUInt16((dataFloat - offset) / scale));
               }
               else if (stringNotNullOrEmpty)
               {
                  retData = BitConverter.GetBytes(UnscaleValue<UInt16>(dataString, scale, offset));
               }
               break;
            case "S16":
            case "int16_T":
               if (floatNotNan)
               {
                  retData = BitConverter.GetBytes((Int16)(dataFloat));
               }
               else if (stringNotNullOrEmpty)
               {
                  retData = BitConverter.GetBytes(UnscaleValue<Int16>(dataString, scale, offset));
               }
               break;
            case "S8":
            case "int8_T":
               if (floatNotNan)
               {
                  retData = new byte[] { (byte)((sbyte)(dataFloat)) };
               }
               else if (stringNotNullOrEmpty)
               {
                  // Only the exact texts "True" and "False" are mapped to 1 and 0; any other
                  // spelling goes to the numeric parse.
                  if (dataString.Equals("True") || dataString.Equals("False"))
                  {
                     dataString = (dataString.Equals("True")) ? "1" : "0";
                  }

                  // UnscaleValue range-checks the value as sbyte, so -1 is stored as 0xFF and
                  // anything outside -128..127 throws OverflowException.
                  retData = new byte[] { (byte)UnscaleValue<sbyte>(dataString, scale, offset) };
               }
               break;
            case "U8":
            case "uint8_T":
            case "bool_t":
            case "boolean_T":
               if (floatNotNan)
               {
                  retData = new byte[] { (byte)(dataFloat) };
               }
               else if (stringNotNullOrEmpty)
               {
                  if (dataString.Equals("True") || dataString.Equals("False"))
                  {
                     dataString = (dataString.Equals("True")) ? "1" : "0";
                  }
                  // The boolean types share the byte path, so any value from 0 to 255 is accepted
                  // and "True" gives 0x01.
                  retData = new byte[] { (byte)UnscaleValue<byte>(dataString, scale, offset) };
               }
               break;
         }

         // Only numeric bytes are reversed; text keeps its order, and a null result passes through
         // unchanged.
         if (BitConverter.IsLittleEndian != _isLittleEndian && dataType != "string" && dataType != "String")
         {
            //Reverse byte order; text keeps its order.
            retData = retData?.Reverse().ToArray();
         }
         return retData;
      }

      private static T UnscaleValue<T>(string dataString, double scale, double offset)
      {
         T returnValue;
         var usCulture = new CultureInfo("en-US");

         // Scaling is skipped only when scale is within float.Epsilon of 1 and offset is within
         // float.Epsilon of 0. Otherwise "12.5" with scale 0.5 becomes 25 before conversion to T.
         if (Math.Abs(scale - 1.0) > Epsilon || Math.Abs(offset - 0.0) > Epsilon)
         {
            // Convert.ChangeType to an integer type rounds ties to even, so 2.5 gives 2, and
            // throws OverflowException when the value is out of range. Text that does not parse
            // throws FormatException.
            returnValue = (T)Convert.ChangeType((ToDouble(dataString) - offset) / scale, typeof(T), usCulture);
         }
         else
         {
            // Even without scaling the text is parsed as a double first, so "3.0" is accepted for
            // an integer type.
            returnValue = (T)Convert.ChangeType(Convert.ChangeType(dataString, typeof(double), usCulture), typeof(T), usCulture);
         }
         return returnValue;
      }

      /// <summary>
      /// Picks a display form by exact, case-sensitive format name; a name matching none of the
      /// branches returns "N/A".
      /// </summary>
      public static string U32Convert(string dataFormat, double valDouble, CultureInfo culture)
      {
         //Support for PNs and SNs that are less than 0xFFFFFFFF.
         if (valDouble > 0xFFFFFFFF || dataFormat.Equals("decimal"))
         {
            // Values above the 32-bit range, and the "decimal" format, print the double with the
            // given culture instead of being converted to an integer.
            return valDouble.ToString(culture);
         }
         // Convert.ToUInt32 rounds fractions and throws OverflowException for values that round
         // below zero.
         uint valUInt = Convert.ToUInt32(valDouble);
         //Conversions for serial numbers.
         string valueAsString = "N/A";
         if (dataFormat.Equals("whole"))
         {
            valueAsString = ToDecimalString(valUInt);
         }
         else if (dataFormat.Equals("hex"))
         {
            valueAsString = ToHexString(valUInt);
         }
         else if (dataFormat.Equals("pn"))
         {
            valueAsString = ToStdPartNumberString(valUInt);
         }
         else if (dataFormat.Equals("Apn"))
         {
            valueAsString = ToApplicationPartNumberString(valUInt);
         }
         else if (dataFormat.Equals("Bpn"))
         {
            valueAsString = ToBasePartNumberString(valUInt);
         }
         else if (dataFormat.Equals("Cpn"))
         {
            valueAsString = ToConfigurationPartNumberString(valUInt);
         }
         else if (dataFormat.Equals("Spn"))
         {
            valueAsString = ToSPartNumberString(valUInt);
         }
         else if (dataFormat.Equals("Kpn"))
         {
            valueAsString = ToKPartNumberString(valUInt);
         }
         else if (dataFormat.Equals("serial"))
         {
            //Do not display serial, if it's FFFFFFFF or DEADBEEF.
            if (valUInt != 0xFFFFFFFF && valUInt != 0xDEADBEEF)
            {
               // Every other serial is shown as 10 zero-padded digits, so 42 gives "0000000042".
               valueAsString = ToSerialNumberString(valUInt);
            }
         }
         return valueAsString;
      }
   }
}
