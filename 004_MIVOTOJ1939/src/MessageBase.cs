/*
 * Shared base for decoded status messages, mapping a raw 16-bit reading to Ok, Error or
 * NotAvailable.
 */
namespace MIVOTO.J1939
{
    public class MessageBase
    {
        public enum MeasurementStatus : int
        {
            Ok = 0,
            Error = 1,
            NotAvailable = 2
        }

        public static MeasurementStatus GetMeasurementStatus(uint val)
        {
            if (val >= 0xFE00 && val <= 0xFEFF)
            {
                return MeasurementStatus.Error;
            }
            // Only 0xFFFF is NotAvailable; 0xFF00-0xFFFE and everything below 0xFE00 count as Ok.
            if (val == 0xFFFF)
            {
                return MeasurementStatus.NotAvailable;
            }
            else
            {
                return MeasurementStatus.Ok;
            }
        }

    }
}
