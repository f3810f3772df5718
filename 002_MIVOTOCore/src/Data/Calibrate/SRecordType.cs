/*
 * S-record kinds S0, S1, S3 and S7; the values are list positions, not the record digits.
 */
namespace MIVOTO.Core.Data.Calibrate
{
    public enum SRecordType
    {
        S0 = 0,
        S1 = 1,
        S3 = 2,
        S7 = 3
    }
}
