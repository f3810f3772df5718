/*
 * Decodes a received frame of PGN 0xFF43 into a scaled temperature value plus a status flag from
 * MessageBase.
 */
using MIVOTO.Core.Data.J1939;
using System;

namespace MIVOTO.J1939.MIVOTO
{
    public class MeasuredExternalTemperature : MessageBase
    {
        private const ushort _pgn = 0xFF43;  // measured ext temp

        public MeasuredExternalTemperature(double measuredTemperature, MeasurementStatus status)
        {
            MeasuredTemperature = measuredTemperature;
            Status = status;
        }

        public static ushort Pgn
        {
            get
            {
                return _pgn;
            }
        }




        public double MeasuredTemperature { get; }

        public MeasurementStatus Status { get; }

        public static MeasuredExternalTemperature Parse(J1939RxMsgType msg)
        {
            if (msg.MsgPgn != Pgn)
            {
                throw new ArgumentException("Message contains incorrect PGN");
            }

            // Raw 16-bit value with its low byte in byte 1. Status is judged on this raw value,
            // and the scaled value is computed even when status is Error or NotAvailable. For
            // example, raw 9472 (0x2500) gives 9472 * 0.03125 - 273 = 23.
            var measuredTemperature = (uint)(msg.MsgData[1] | (msg.MsgData[2] << 8));
            var measuredTemperatureStatus = GetMeasurementStatus(measuredTemperature);
            var scaledTemperature = measuredTemperature * 0.03125 - 273;
            return new MeasuredExternalTemperature(scaledTemperature, measuredTemperatureStatus);
        }
    }
}
