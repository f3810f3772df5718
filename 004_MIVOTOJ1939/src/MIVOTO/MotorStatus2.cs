/*
 * Decodes a received motor status frame of PGN 0xFF23 carrying state bits, speed, external
 * temperature and power. Parse rejects other PGNs with ArgumentException, unpacks the fields, and
 * hands temperature and power to the constructor as raw 16-bit values. The constructor scales them
 * and derives a MeasurementStatus for each from the raw value through GetMeasurementStatus. Speed
 * is scaled in Parse and has no status.
 */
using MIVOTO.Core.Data.J1939;
using System;

namespace MIVOTO.J1939.MIVOTO
{
    public class MotorStatus2 : MessageBase
    {
        private const ushort _pgn = 0xFF23;  // motor status two

        public enum OnOffDirStatus : int
        {
            Off = 0,
            On = 1,
            Reverse = 2,
            NotAvailable = 3,

        }
        public enum ControllerStatus : int
        {
            NormalOperation = 0,
            UnableToStart = 1,
            OverVoltageProtectionShutdown = 2,
            UnderVoltageProtectionShutdown = 3,
            OverTemperatureProtectionShutdown = 4,
            SpeedLimitedDueToAmperageLimit = 5,
            SpeedLimitedDueToMaxOutputCapibility = 6,
            SpeedLimitedDueToTorqueLimit = 7,
            SpeedLimitedDueToOverTemperatureProtection = 8,
            ExceedingCmdSpeedDueToExternalForce = 9,
            Reserved10 = 10,
            Reserved11 = 11,
            Reserved12 = 12,
            Reserved13 = 13,
            Reserved14 = 14,
            NotAvailable = 15,

        }
        public enum CommandStatus : int
        {
            CommandInternal = 0,
            CommandExternal = 1,
            CommandDefault = 2,
            NotAvailable = 3,
        }
        public enum ServiceIndicator : int
        {
            ServiceNotRequired = 0,
            ServiceRequired = 1,
            Reserved = 2,
            NotAvailble = 3,
        }
        public enum OperationStatus : int
        {
            NormalOperation = 0,
            DeratedOperation = 1,
            NotOperable = 2,
            NotAvailable = 3,
        }

        /// <summary>
        /// Expects speed already scaled but temperature and power raw; passing scaled values here
        /// would scale them twice.
        /// </summary>
        public MotorStatus2(OnOffDirStatus onOffStatus,
                            ControllerStatus ctrlStatus,
                            CommandStatus commandStatus,
                            double measuredMotorSpeed,
                            uint measuredExternalTempUnScaled,
                            uint measuredMotorPowerUnscaled,
                            ServiceIndicator serviceIndicator,
                            OperationStatus operationStatus)
        {
            OnOffStatus = onOffStatus;
            CtrlStatus = ctrlStatus;
            CmdStatus = commandStatus;
            SvcIndicator = serviceIndicator;
            OpStatus = operationStatus;
            MeasuredMotorSpeed = measuredMotorSpeed;
            // Scaling is applied regardless of status, so raw 0xFFFF power reads NotAvailable yet
            // still yields 65535 * 0.5 = 32767.5.
            MeasuredMotorPower = measuredMotorPowerUnscaled*0.5;
            MeasuredMotorPowerStatus = GetMeasurementStatus(measuredMotorPowerUnscaled);
            // Raw 9472 gives 9472 * 0.03125 - 273 = 23.
            MeasuredExternalTemp = measuredExternalTempUnScaled*0.03125-273;
            MeasuredExternalTempStatus = GetMeasurementStatus(measuredExternalTempUnScaled);
        }

       




        public CommandStatus CmdStatus { get; }
        public ServiceIndicator SvcIndicator { get; }
        public OperationStatus OpStatus { get; }
        public MeasurementStatus MeasuredMotorPowerStatus { get; }

        public static ushort Pgn
        {
            get { return _pgn; }
        }


         public OnOffDirStatus OnOffStatus { get; }
      
       
        public ControllerStatus CtrlStatus { get; }
        public double MeasuredMotorSpeed { get; }
        public double MeasuredExternalTemp { get; }
        public MeasurementStatus MeasuredExternalTempStatus { get; }
      
        public double MeasuredMotorPower { get; }


        public static MotorStatus2 Parse(J1939RxMsgType msg)
        {
            if (msg.MsgPgn != Pgn)
            {
                throw new ArgumentException("Message contains incorrect PGN");
            }
            // Byte 0 holds on/off/direction in bits 0-1, controller status in bits 2-5 and command
            // source in bits 6-7. For example, 0x44 gives 0 (Off), 1 (UnableToStart) and 1
            // (CommandExternal).
            int onOffStatus = (msg.MsgData[0] & 0x3);
            var ctrlStatus = (ControllerStatus)((msg.MsgData[0] >> 2) & 0xf);
            var cmdStatus = (CommandStatus)((msg.MsgData[0] >> 6) & 0x3);
            // Bytes 1-2 are little-endian in half units, so D0 07 gives 1000.
            var measuredMotorSpeed = (msg.MsgData[1] | (msg.MsgData[2] << 8)) * 0.5;
            // Temperature in bytes 3-4 and power in bytes 5-6 stay raw so the constructor can test
            // them for the error and not-available codes.
            var measuredExternalTemp = (uint)(msg.MsgData[3] | (msg.MsgData[4] << 8));
            var measuredMotorPower = (uint)(msg.MsgData[5] | (msg.MsgData[6] << 8));
            // Byte 7 holds the service indicator in bits 0-1 and operation status in bits 2-3;
            // higher bits are ignored.
            var svcIndicator = (ServiceIndicator)(msg.MsgData[7] & 0x3);
            var opStatus = (OperationStatus)((msg.MsgData[7] >> 2) & 0x3);

            return new MotorStatus2((OnOffDirStatus)onOffStatus, ctrlStatus,cmdStatus,measuredMotorSpeed, measuredExternalTemp, measuredMotorPower, svcIndicator,opStatus);
        }

    }
}
