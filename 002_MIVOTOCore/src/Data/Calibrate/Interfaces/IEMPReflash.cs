/*
 * Contract for reflashing from an S-record file path or a base software object, with optional
 * hardware compatibility checks or a blind run, plus ReflashInit, which also has a blind variant.
 */
using MIVOTO.Core.Data.Calibrate.Calibration;
using JetBrains.Annotations;

namespace MIVOTO.Core.Data.Calibrate.Interfaces
{
    public interface IEMPReflash
    {
        [NotNull] 
        ReflashReturn Reflash([NotNull] string sRecordFile, [CanBeNull] System.IProgress<ProgressInfo> progress);

        [NotNull] 
        ReflashReturn Reflash([NotNull] BaseSoftware mivotoBaseSoftware, bool checkHwCompatibility, [CanBeNull] System.IProgress<ProgressInfo> progress, bool isBlindReflash = false);

        [NotNull] 
        ReflashReturn ReflashInit([CanBeNull] System.IProgress<ProgressInfo> progress, bool isBlindInit = false);
    }
}
