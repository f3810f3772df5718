/*
 * Builds the 8-byte payload of a motor command frame with PGN 0xEF00 and wraps it in a priority-6
 * transmit message. Every argument is optional, and an omitted field is sent as all ones.
 */
using MIVOTO.Core.Data.J1939;

namespace MIVOTO.J1939.MIVOTO
{
    public class MotorCommandMessage
    {
        private const ushort _pgn = 0xEF00;  // motor command

        public static ushort Pgn
        {
            get
            {
                return _pgn;
            }
        }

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

        /// <summary>
        /// Takes source before destination, while the J1939TxMsgType constructor receives
        /// destination before source.
        /// </summary>
        public J1939TxMsgType GenerateMsg(byte source, byte destination, MotorOnOffDirCommand onOff = MotorOnOffDirCommand.TakeNoAction,
                                                PowerHoldCommand powerHold = PowerHoldCommand.TakeNoAction, int? speed = null, int? pctSpeed = null)
        {

            var j1939Msg = new J1939TxMsgType(0x0, _pgn, 0x06, destination, source,  CreateSpdCmdData(onOff, powerHold, speed, pctSpeed));

            return j1939Msg;
        }

        public byte[] CreateSpdCmdData(MotorOnOffDirCommand onOffCmd = MotorOnOffDirCommand.TakeNoAction, PowerHoldCommand powerHold = PowerHoldCommand.TakeNoAction,
                                        int? speed = null, int? pctSpeed = null)
        {
            byte[] data = new byte[8];

            // First byte contains On/Off State and Power Hold
            var onOff = (byte)onOffCmd;
            var powHld = (byte)powerHold;
            // Speed and percent speed are doubled by the left shift. So 1000 becomes 2000 =
            // 0x07D0, sent as D0 07. Only the low 16 and 8 bits survive the byte casts.
            var spd = speed == null ? 0xFFFF : speed << 1;
            var pspd = pctSpeed == null ? 0xFF : pctSpeed << 1;

            // Bits 0-1 hold the on/off/direction command, bits 2-3 hold power hold, and bits 4-7
            // are forced to 1. So On with power hold TakeNoAction gives 0xFD.
            data[0] = (byte)(0xF0 | ((onOff & 0x03) |
                (powHld & 0x03) << 2));
            data[1] = (byte)(spd);
            data[2] = (byte)(spd >> 8);
            data[3] = (byte)(pspd);
            data[4] = 0xFF;
            data[5] = 0xFF;
            data[6] = 0xFF;
            data[7] = 0xFF;

            return data;
        }
    }
}
