namespace MIVOTO.Core.Data.Calibrate
{
    /// <summary>
    /// An S-record file as read from or written to program memory; no caller reads a member of
    /// it yet.
    /// </summary>
    public class SRecordFile
    {
    }
}
