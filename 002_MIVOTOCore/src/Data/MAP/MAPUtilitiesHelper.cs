/*
 * Exposes the static MAPUtilities session builders through the ISessionUtility interface, so code
 * that holds an ISessionUtility can create MAP read and write sessions. Each method passes its
 * arguments on unchanged, so null checks, exceptions and the returned MAPSession objects are
 * exactly those of MAPUtilities.
 */
using System.Collections.Generic;

namespace MIVOTO.Core.Data.MAP
{
    public class MAPUtilitiesHelper : ISessionUtility
    {
        public object GetReadSession(CompatibilitySection compatibilitySection)
        {
            return MAPUtilities.GetReadSession(compatibilitySection);
        }

        public object GetReadSession(CompatibilityFile cf, string memorySection)
        {
            return MAPUtilities.GetReadSession(cf, memorySection);
        }

        public object GetWriteSession(CompatibilitySection compatibilitySection, byte[] writeData)
        {
            return MAPUtilities.GetWriteSession(compatibilitySection, writeData);
        }

        public object GetWriteSession(CompatibilitySection compatibilitySection, List<MIVOTOConvertDataChange> changeList, byte[] rawReplaceData = null)
        {
            return MAPUtilities.GetWriteSession(compatibilitySection, changeList, rawReplaceData);
        }

        public object GetWriteSession(CompatibilityFile cf, string memorySection, byte[] writeData)
        {
            return MAPUtilities.GetWriteSession(cf, memorySection, writeData);
        }
    }
}
