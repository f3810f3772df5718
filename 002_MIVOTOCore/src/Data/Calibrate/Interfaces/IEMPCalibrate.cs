/*
 * Public contract for writing a calibration object or NVars with optional progress, and for
 * verifying a combined calibration against an S part number, returning a CalibrationStatus.
 */
using MIVOTO.Core.Data.Calibrate.Calibration;
using MIVOTO.Core.PartNumber;
using JetBrains.Annotations;

namespace MIVOTO.Core.Data.Calibrate.Interfaces
{
    [PublicAPI]
    public interface IEMPCalibrate
    {
        [NotNull]
        CalibrationReturn WriteCalibration([NotNull] object calibration, [CanBeNull] System.IProgress<ProgressInfo> progress);

        [NotNull]
        CalibrationReturn WriteNVars([NotNull] NVarArgs nVarArgs, [CanBeNull] System.IProgress<ProgressInfo> progress);

        [NotNull]
        CalibrationStatus VerifyCalibration([NotNull] CombinedCalibration combinedCal, [NotNull] CalibrationPartNumber sPn);
    }
}
