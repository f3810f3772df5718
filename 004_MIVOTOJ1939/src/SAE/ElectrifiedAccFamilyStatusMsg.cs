/*
 * Decodes status frames for a family of electrified accessory devices that share one data layout
 * but each have their own PGN, listed in StatusPgn. An instance is bound to one PGN. Build a
 * template with the single-argument constructor, whose fields all read NotAvailable or zero, then
 * call Parse on it for each received frame. Parse checks the frame's PGN against the instance,
 * unpacks the same byte layout as MotorStatus2, and returns a new instance for the same PGN
 * without changing the template.
 */
using System;
using MIVOTO.Core.Data.J1939;

namespace MIVOTO.J1939.SAE
{
    public class ElectrifiedAccFamilyStatusMsg : MessageBase
    {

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
        /// Each value is cast to uint for PgnHexValue and compared with the received frame's PGN.
        /// </summary>
        public enum StatusPgn : int
        {
            EAMS_ElectrifiedAccessoryMotorStatus = 64513, // EA Accessory Motor status ffa1
            EAPECPS_ElectrifiedAccessoryPowerElectronicsCoolantPumpStatus = 64511, // EA Power Electronics Coolant Pump Status ff9f
            EAPMCPS_ElectrifiedAccessoryPropulsionMotorCoolantPumpStatus = 64510, // EA Propulsion Motor Coolant Pump Status ff9e
            EAPMOPS_ElectrifiedAccesosryPropulsionMotorOilPumpStatus = 64509, // EA Propulsion Ele. Oil pump status ff9d
            EAPECF1S_ElectrifiedAccessoryPowerElectronicsCoolanFan1Status = 64508, // EA Power Ele. Coolant Fan 1 Status ff9c
            EAPECF2S_ElectrifiedAccessoryPowerElectronicsCoolanFan2Status = 64507, // EA Power Ele. Coolant Fan 2 status  ff9b
            EAPECF3S_ElectrifiedAccessoryPowerElectronicsCoolanFan3Status = 64506, // EA Power Ele. Coolant Fan 3 status ff9a
            EAPMCF1S_ElectrifiedAccessoryPropulsionMotorCoolantFan1Status = 64505, // EA Propulsion Ele. Coolant Fan 1 Status ff99
            EAPMCF2S_ElectrifiedAccessoryPropulsionMotorCoolantFan2Status = 64504, // EA Propulsion Ele. Coolant Fan 2 status ff98
            EAPMCF3S_ElectrifiedAccessoryPropulsionMotorCoolantFan3Status = 64503
        };

        /// <summary>
        /// Speed arrives already scaled, while temperature and power arrive raw and are scaled
        /// here. Their statuses are judged on the raw values; for example, raw power 0xFE10 gives
        /// Error and 65040 * 0.5 = 32520.
        /// </summary>
        public ElectrifiedAccFamilyStatusMsg(StatusPgn pgn,
                                            OnOffDirStatus onOffStatus,
                                            ControllerStatus ctrlStatus,
                                            CommandStatus commandStatus,
                                            double measuredMotorSpeed,
                                            uint measuredExternalTempUnScaled,
                                            uint measuredMotorPowerUnscaled,
                                            ServiceIndicator serviceIndicator,
                                            OperationStatus operationStatus)
        {
            PgnHexValue = (uint)pgn;
            PgnEnum = pgn;
            OnOffStatus = onOffStatus;
            CtrlStatus = ctrlStatus;
            CmdStatus = commandStatus;
            SvcIndicator = serviceIndicator;
            OpStatus = operationStatus;
            MeasuredMotorSpeed = measuredMotorSpeed;
            MeasuredMotorPower = measuredMotorPowerUnscaled * 0.5;
            MeasuredMotorPowerStatus = GetMeasurementStatus(measuredMotorPowerUnscaled);
            MeasuredExternalTemp = measuredExternalTempUnScaled * 0.03125 - 273;
            MeasuredExternalTempStatus = GetMeasurementStatus(measuredExternalTempUnScaled);
        }

        /// <summary>
        /// Template for Parse: binds the PGN and marks every status NotAvailable with zero
        /// measurements, so it can stand in before any frame arrives.
        /// </summary>
        public ElectrifiedAccFamilyStatusMsg(StatusPgn pgn)
        {
            PgnHexValue = (uint)pgn;
            PgnEnum = pgn;
            OnOffStatus = OnOffDirStatus.NotAvailable;
            CtrlStatus = ControllerStatus.NotAvailable;
            CmdStatus = CommandStatus.NotAvailable;
            SvcIndicator = ServiceIndicator.NotAvailble;
            OpStatus = OperationStatus.NotAvailable;
            MeasuredMotorSpeed = 0;
            MeasuredMotorPower = 0;
            MeasuredMotorPowerStatus = MeasurementStatus.NotAvailable;
            MeasuredExternalTemp = 0;
            MeasuredExternalTempStatus = MeasurementStatus.NotAvailable;
        }

        public CommandStatus CmdStatus { get; }
        public ServiceIndicator SvcIndicator { get; }
        public OperationStatus OpStatus { get; }
        public MeasurementStatus MeasuredMotorPowerStatus { get; }
        public uint PgnHexValue { get; }
        /// <summary>
        /// Settable, but PgnHexValue is fixed at construction and is not updated when this changes.
        /// Parse checks PgnHexValue and copies PgnEnum into its result.
        /// </summary>
        public StatusPgn PgnEnum { get; set; }
        public OnOffDirStatus OnOffStatus { get; }
        public ControllerStatus CtrlStatus { get; }
        public double MeasuredMotorSpeed { get; }
        public double MeasuredExternalTemp { get; }
        public MeasurementStatus MeasuredExternalTempStatus { get; }
        public double MeasuredMotorPower { get; }




        /// <summary>
        /// Instance method, so the expected PGN comes from this object; a frame for a different
        /// family member throws ArgumentException.
        /// </summary>
        public ElectrifiedAccFamilyStatusMsg Parse(J1939RxMsgType msg)
        {
            if (msg.MsgPgn != PgnHexValue)
            {
                throw new ArgumentException("Message contains incorrect PGN");
            }

            // Byte 0 holds on/off/direction in bits 0-1, controller status in bits 2-5 and command
            // status in bits 6-7. For example, 0x81 gives On, NormalOperation and CommandDefault.
            var onOffStatus = (OnOffDirStatus)(msg.MsgData[0] & 0x3);
            var ctrlStatus = (ControllerStatus)((msg.MsgData[0] >> 2) & 0xf);
            var cmdStatus = (CommandStatus)((msg.MsgData[0] >> 6) & 0x3);
            // Bytes 1-2 are a little-endian count in half units, so E8 03 (1000) gives 500.
            var measuredMotorSpeed = (msg.MsgData[1] | (msg.MsgData[2] << 8)) * 0.5;
            // Temperature in bytes 3-4 and power in bytes 5-6 are passed raw so the constructor
            // can spot the 0xFE00-0xFEFF error range and 0xFFFF.
            var measuredExternalTemp = (uint)(msg.MsgData[3] | (msg.MsgData[4] << 8));
            var measuredMotorPower = (uint)(msg.MsgData[5] | (msg.MsgData[6] << 8));
            // Byte 7 holds the service indicator in bits 0-1 and operation status in bits 2-3;
            // bits 4-7 are not read.
            var svcIndicator = (ServiceIndicator)(msg.MsgData[7] & 0x3);
            var opStatus = (OperationStatus)((msg.MsgData[7] >> 2) & 0x3);

            // Returns a new object for the same PGN, leaving this template unchanged.
            return new ElectrifiedAccFamilyStatusMsg(PgnEnum, onOffStatus, ctrlStatus, cmdStatus, measuredMotorSpeed, measuredExternalTemp, measuredMotorPower, svcIndicator, opStatus);
        }


    }
}
