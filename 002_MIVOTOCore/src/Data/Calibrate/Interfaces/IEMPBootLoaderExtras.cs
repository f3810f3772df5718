/*
 * Boot-loader reads of program memory, either filling an S-record file or returning a map from
 * address to 16-bit word, plus a RAM read. The longer 16-bit overload can skip GoToBoot and choose
 * whether to reboot when done.
 */
using System.Collections.Generic;
using MIVOTO.Core.Data.Calibrate.Calibration;
using JetBrains.Annotations;

namespace MIVOTO.Core.Data.Calibrate.Interfaces
{
    public interface IEMPBootLoaderExtras
    {
        SRecordFile ReadProgramMemory([NotNull] SRecordFile sourceSRecordFile, [CanBeNull] System.IProgress<ProgressInfo> progress);

        [NotNull]
        Dictionary<uint, ushort> ReadProgramMemory16Bit(uint startAddress, uint endAddress, [CanBeNull] System.IProgress<ProgressInfo> progress,  bool skipGoToBoot = false, bool rebootWhenDone = true);

        [NotNull]
        Dictionary<uint, ushort> ReadProgramMemory16Bit(uint startAddress, uint endAddress, [CanBeNull] System.IProgress<ProgressInfo> progress);

        void ReadRam();
    }
}
