/*
 * Builds MAPSession objects for reading or writing one compatibility section. The section name
 * picks a memory space byte, the pointer object is fixed at 0x80 with the special-address flag
 * set, and writes carry the section's LengthOfData with the payload. The overloads that take a
 * file or a change list resolve or encode their input, then call the section-based builders.
 * Sessions come back as object, so callers must cast them back to MAPSession.
 */
using System;

namespace MIVOTO.Core.Data.MAP
{
    using System.Collections.Generic;

    public static class MAPUtilities
    {
        /// <summary>
        /// Upper-cases the section name before matching, so "ak" gives 0x89; an unknown name gives
        /// 0x00, and a null name throws NullReferenceException.
        /// </summary>
        public static byte GetSpaceForVarSection(string var)
        {
            byte ret = 0x00;
            switch (var.ToUpper())
            {
                case "A": ret = 0x88; break;
                case "C": ret = 0x87; break;
                case "M": ret = 0x84; break;
                case "I": ret = 0x85; break;
                case "T": ret = 0x86; break;
                case "S": ret = 0x83; break;
                case "D": ret = 0x8A; break;
                case "W": ret = 0x8B; break;
                case "H": ret = 0x8C; break;
                case "U": ret = 0x95; break;
                case "P": ret = 0x96; break;
                case "AK": ret = 0x89; break;
                case "N": ret = 0x98; break;
            }
            return ret;
        }

        public static object GetReadSession(CompatibilitySection compatSec)
        {
            if (compatSec == null)
            {
                throw new ArgumentNullException("compatSec");
            }

            var pointerEx = MAPUtilities.GetSpaceForVarSection(compatSec.SectionName);

            return new MAPSession()
            {
                Command = MAPCommand.Read,
                CompatibilitySection = compatSec,
                PointerExtSpace = pointerEx,
                PointerObject = 0x80,
                IsSpacialAddress = true,
                DataLength = 0
            };
        }

        /// <summary>
        /// A null section from the file's indexer is rejected by the section overload with
        /// ArgumentNullException.
        /// </summary>
        public static object GetReadSession(CompatibilityFile compat, string memorySection)
        {
            return GetReadSession(compat[memorySection]);
        }

        public static object GetWriteSession(CompatibilityFile compat, string memorySection, byte[] writeData)
        {
            if (compat == null)
            {
                throw new ArgumentNullException("Compatibility file information cannot be null.");
            }
            return GetWriteSession(compat[memorySection], writeData);
        }

        public static object GetWriteSession(CompatibilitySection compatibilitySection, List<MIVOTOConvertDataChange> changeList, byte[] rawReplaceData = null)
        {
            // MIVOTOConvert builds the payload from the change list, the optional raw bytes and
            // the section, and that payload is passed on unchanged.
            var convert = new MIVOTOConvert(true);
            var writeData = convert.EncodeByteArray(changeList, rawReplaceData, compatibilitySection);

            return GetWriteSession(compatibilitySection, writeData);
        }

        public static object GetWriteSession(CompatibilitySection compatibilitySection, byte[] writeData)
        {
            if (compatibilitySection == null)
            {
                throw new ArgumentNullException("compatibilitySection", "Cannot find compatibility section");
            }
            var pointerEx = MAPUtilities.GetSpaceForVarSection(compatibilitySection.SectionName);

            // DataLength comes from the section's LengthOfData, not from the length of writeData.
            return new MAPSession()
            {
                Command = MAPCommand.Write,
                CompatibilitySection = compatibilitySection,
                PointerExtSpace = pointerEx,
                PointerObject = 0x80,
                IsSpacialAddress = true,
                DataLength = compatibilitySection.LengthOfData,
                Data = writeData
            };
        }
    }
}
