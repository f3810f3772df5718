/*
 * Decodes a received motor status frame of PGN 0xFF03 into typed fields. Parse rejects any other
 * PGN with ArgumentException. It unpacks bit fields and little-endian words from the eight data
 * bytes and passes the results to the constructor unchanged.
 */
using MIVOTO.Core.Data.J1939;
using System;


namespace MIVOTO.J1939.MIVOTO
{ 
    public class MotorStatus1 : MessageBase
    {
        private const ushort _pgn = 0xFF03;  // motor status one

        public enum OnOffDirStatus : int
        {
            Off = 0,
            On = 1,
            Reverse = 2,
            NotAvailable = 3,

        }
        /// <summary>
        /// Five-bit field, so every value 0..31 has a named member.
        /// </summary>
        public enum ControllerStatus : int
        {
            ExceedingCmdSpeedDueToExternalForce = 0,
            Reserved1 = 1,
            Reserved2 = 2,
            Reserved3 = 3,
            Reserved4 = 4,
            Reserved5 = 5,
            Reserved6 = 6,
            Reserved7 = 7,
            Reserved8 = 8,
            Reserved9 = 9,
            Reserved10 = 10,
            Reserved11 = 11,
            Reserved12 = 12,
            Reserved13 = 13,
            Reserved14 = 14,
            Reserved15 = 15,
            NormalOperation = 16,
            MivotoUseOnly1 = 17,
            MivotoUseOnly2 = 18,
            MivotoUseOnly3 = 19,
            UnableToStart = 20,
            MivotoUseOnly4 = 21,
            OverVoltageProtectionShutdown = 22,
            UnderVoltageProtectionShutdown = 23,
            MivotoUseOnly5 = 24,
            OverTemperatureProtectionShutdown = 25,
            MivotoUseOnly6 = 26,
            OperatingAtAmperateLimit = 27,
            OperatingAtMaxControlEffort = 28,
            OperatingAtTorqueLimit = 29,
            TemperatureRollback = 30,
            NotAvailable = 31,

        }

        /// <summary>
        /// Stores values as given; Parse supplies speed and percent speed already scaled.
        /// </summary>
        public MotorStatus1(OnOffDirStatus onOffStatus,
                            ControllerStatus ctrlStatus,
                            double measuredMotorSpeed,
                            uint measuredMotorPower,
                            double measuredMotorPctSpeed)
        {
            OnOffStatus = onOffStatus;
            CtrlStatus = ctrlStatus;
            MeasuredMotorSpeed = measuredMotorSpeed;
            MeasuredMotorPower = measuredMotorPower;
            MeasuredMotorPctSpeed = measuredMotorPctSpeed;
        }

        public static ushort Pgn
        {
            get { return _pgn; }
        }






        public OnOffDirStatus OnOffStatus { get; }
        public ControllerStatus CtrlStatus { get; }
        public double MeasuredMotorSpeed { get; }
        /// <summary>
        /// Raw 16-bit value from bytes 5-6, with no scaling or status check applied.
        /// </summary>
        public uint MeasuredMotorPower { get; }
        public double MeasuredMotorPctSpeed { get; }


        public static MotorStatus1 Parse(J1939RxMsgType msg)
        {
            if (msg.MsgPgn != Pgn)
            {
                throw new ArgumentException("Message contains incorrect PGN");
            }

            // Byte 0 packs the on/off/direction state in bits 0-1 and the controller status in
            // bits 2-6. For example, 0x41 gives 1 (On) and 16 (NormalOperation).
            var onOffStatus = (msg.MsgData[0] & 0x3);
            var ctrlStatus = (ControllerStatus)((msg.MsgData[0] >> 2) & 0x1f);
            // Bytes 1-2 form a little-endian count in half units, so D0 07 gives 2000 * 0.5 =
            // 1000. Bytes 3-4 are not read.
            var measuredMotorSpeed = (msg.MsgData[1] | (msg.MsgData[2] << 8)) * 0.5;
            var measuredMotorPower = (uint)(msg.MsgData[5] | (msg.MsgData[6] << 8));
            // Byte 7 is also in half units, so 0x64 gives 50.
            var measuredMotorPctSpeed = msg.MsgData[7] * 0.5;



            return new MotorStatus1((OnOffDirStatus)onOffStatus, ctrlStatus, measuredMotorSpeed, measuredMotorPower, measuredMotorPctSpeed);
        }
    }
}
