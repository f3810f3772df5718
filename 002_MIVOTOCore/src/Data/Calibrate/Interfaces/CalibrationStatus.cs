/*
 * Result of calibration verification: OK, failure, or combined calibration not supported.
 */
namespace MIVOTO.Core.Data.Calibrate.Interfaces
{
    public enum CalibrationStatus
    {
        CalibrationOK = 0,
        CalibrationFail = 1,
        CombinedCalibrationNotSupported = 2
    }
}
