namespace MIVOTO.Core.Data.Calibrate
{
    /// <summary>
    /// Result of a calibration write; no caller reads a member of it yet.
    /// </summary>
    public class CalibrationReturn
    {
    }
}
