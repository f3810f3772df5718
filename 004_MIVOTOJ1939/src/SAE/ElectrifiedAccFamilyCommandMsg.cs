using MIVOTO.Core.Data.J1939;

namespace MIVOTO.J1939.SAE
{
    public class ElectrifiedAccFamilyCommandMsg
    {
        public enum MotorOnOffDirCommand : int
        {
            Off = 0,
            On = 1,
            Reverse = 2,
            TakeNoAction = 3,
        }
        public enum PowerHoldCommand : int
        {
            Off = 0,
            On = 1,
            Reserved = 2,
            TakeNoAction = 3,
        }
        public enum CommandPgn : int
        {
            /// <summary>
            /// Each value here is a decimal PGN; for example, 32000 is 0x7D00.
            /// </summary>
            EAMC_ElectrifiedAccessoryMotor = 32000,// EA Motor Command ddcu
            EAPECPC_ElectrifiedAccessoryPowerElectronicsCoolantPump = 31488,  // EA Power Electronics Coolant Pump Command
            EAPMCPC_ElectrifiedAccessoryPropulsionMotorCoolantPump = 31232,  // EA Propulsion Ele. Coolant Pump Command ddcr
            EAPMOPC_ElectrifiedAccesosryPropulsionMotorOilPump = 30976,  // EA Propulsion Ele. Oil Pump command ddda
            EAPECF1C_ElectrifiedAccessoryPowerElectronicsCoolanFan1 = 30720,  // EA Power Ele. Coolant Fan 1 command ddc9
            EAPECF2C_ElectrifiedAccessoryPowerElectronicsCoolanFan2 = 30464,  // EA Power Ele. Coolant Fan 2 command ddc7
            EAPECF3C_ElectrifiedAccessoryPowerElectronicsCoolanFan3 = 30208,  // EA Power Ele. Coolant Fan 3 command ddc5
            EAPMCF1C_ElectrifiedAccessoryPropulsionMotorCoolantFan1 = 29952,  // EA Propulsion Ele. Coolant Fan 1 command ddc4
            EAPMCF2C_ElectrifiedAccessoryPropulsionMotorCoolantFan2 = 29696,  // EA Propulsion Ele. Coolant Fan 2 command ddc2
            EAPMCF3C_ElectrifiedAccessoryPropulsionMotorCoolantFan3 = 29440,  // EA Propulsion Ele. Coolant Fan 3 command ddc0
        };



        public ElectrifiedAccFamilyCommandMsg(CommandPgn pgn)
        {
            PgnHexValue = (uint)pgn;
            PgnEnum = pgn;
        }
        public uint PgnHexValue { get; }

        public CommandPgn PgnEnum { get; set; }

        /// <summary>
        /// Note that the parameter order is source then destination, while the J1939TxMsgType
        /// constructor takes destination then source.
        /// </summary>
        public J1939TxMsgType GenerateMsg(byte source, byte destination, MotorOnOffDirCommand onOff = MotorOnOffDirCommand.TakeNoAction,
                                                PowerHoldCommand powerHold = PowerHoldCommand.TakeNoAction, int? speed = null, int? pctSpeed = null)
        {
            var prio = 6;
            var j1939Msg = new J1939TxMsgType(0x0, PgnHexValue, (byte)prio, destination, source,  CreateSpdCmdData(onOff, powerHold, speed, pctSpeed));
            return j1939Msg;
        }

        public byte[] CreateSpdCmdData(MotorOnOffDirCommand onOffCmd = MotorOnOffDirCommand.TakeNoAction, PowerHoldCommand powerHold = PowerHoldCommand.TakeNoAction,
                                        int? speed = null, int? pctSpeed = null)
        {
            byte[] data = new byte[8];

            // First byte contains On/Off State and Power Hold
            var onOff = (byte)onOffCmd;
            var powHld = (byte)powerHold;
            // Speed is sent at 0.5 per bit, so the raw value is speed * 2. For example, 1000
            // becomes 2000 = 0x07D0, sent as D0 07. A null speed sends 0xFFFF, meaning not
            // available.
            var spd = speed == null ? 0xFFFF : speed << 1;
            // Percent speed also uses 0.5 per bit, but only the low byte is sent, so inputs of 128
            // or more wrap around. Null sends 0xFF.
            var pspd = pctSpeed == null ? 0xFF : pctSpeed << 1;

            // Bits 0-1 carry on/off/direction, bits 2-3 carry power hold, and bits 4-7 are fixed
            // at 1. With both set to TakeNoAction the byte is 0xFF.
            data[0] = (byte)(0xF0 | ((onOff & 0x03) |
                (powHld & 0x03) << 2));
            data[1] = (byte)(spd);
            data[2] = (byte)(spd >> 8);
            // A negative speed or percent is also truncated to its low bytes without any error.
            data[3] = (byte)(pspd);
            data[4] = 0xFF;
            data[5] = 0xFF;
            data[6] = 0xFF;
            data[7] = 0xFF;

            return data;
        }

    }
}
