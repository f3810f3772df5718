/*
 * Contract for writing application and configuration calibrations and NVars, and for checking a
 * list of combined calibrations against an S part number. The write calls return a non-null
 * CalibrationReturn and accept an optional progress reporter. Verification returns its position
 * through two out counters.
 */
using System.Collections.Generic;
using System.Globalization;
using MIVOTO.Core.Data.Calibrate.Calibration;
using MIVOTO.Core.Data.Calibrate.Interfaces;
using MIVOTO.Core.PartNumber;
using JetBrains.Annotations;

namespace MIVOTO.Core.Data.Calibrate
{

    public interface ICalibrationHandler
    {
        [NotNull]
        CalibrationReturn WriteCalibrationAppConfig([NotNull] MIVOTOCalibration calibration, [CanBeNull] System.IProgress<ProgressInfo> progress);

        [NotNull]
        CalibrationReturn WriteNVars([NotNull] NVarArgs nVarArgs, [CanBeNull] System.IProgress<ProgressInfo> progress);

        void VerifyCalibration( [NotNull] List<CombinedCalibrationData> allCals, [NotNull] CalibrationPartNumber sNumber, [NotNull] CultureInfo cultureInfo, [NotNull] out int progressIndex,[NotNull] out int progressTotal, [CanBeNull] System.IProgress<ProgressInfo> progress);
    }
}
