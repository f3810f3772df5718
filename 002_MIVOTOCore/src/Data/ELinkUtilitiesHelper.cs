/*
 * Builds ComponentElinkBlockData requests that read or write a whole compatibility section, always
 * taking Address and ReadWriteLength from the section's FirstAddress and LengthOfData. The
 * change-list write overload encodes the changes with a little-endian MIVOTOConvert and then
 * passes the resulting bytes to the byte-array overload.
 */
using System.Collections.Generic;

namespace MIVOTO.Core.Data
{
   public class ELinkUtilitiesHelper : ISessionUtility
   {
      public object GetReadSession(CompatibilityFile cf, string memorySection)
      {
         var compatibilitySection = cf[memorySection];
         return GetReadSession(compatibilitySection);
      }

      public object GetReadSession(CompatibilitySection compatibilitySection)
      {
         var addr = compatibilitySection.FirstAddress;
         var rdWrLen = compatibilitySection.LengthOfData;
         return new ComponentElinkBlockData{Address = addr, ReadWriteLength = rdWrLen, Command = ComponentElinkBlockData.ComponentCommand.Read};
      }

      public object GetWriteSession(CompatibilitySection compatibilitySection, List<MIVOTOConvertDataChange> changeList, byte[] rawReplaceData = null)
      {
         // Constructing with true makes this converter little-endian.
         MIVOTOConvert utility = new MIVOTOConvert(true);
         // A null rawReplaceData starts the block from zero bytes. Otherwise it must hold at least
         // LengthOfData bytes, or EncodeByteArray throws DataMisalignedException. The changeList
         // itself may gain an extra pad-counter entry.
         var writeData = utility.EncodeByteArray(changeList, rawReplaceData, compatibilitySection);
         return GetWriteSession(compatibilitySection, writeData);
      }

      public object GetWriteSession(CompatibilitySection compatibilitySection, byte[] writeData)
      {
         var addr = compatibilitySection.FirstAddress;
         var rdWrLen = compatibilitySection.LengthOfData;
         return new ComponentElinkBlockData() { Address = addr, ReadWriteLength = rdWrLen, Command = ComponentElinkBlockData.ComponentCommand.Write, Data = writeData };
      }
   }
}
