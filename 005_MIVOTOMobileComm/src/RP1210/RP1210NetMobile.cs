using System;
using System.Text;
using MIVOTO.Core.Data.J1939;
using Driver = MIVOTO.Datalink.RP1210.API;
using MIVOTO.RP1210.API;

namespace MIVOTO.Mobile.Comm.RP1210
{
    /// <summary>
    /// IRP1210Net over a mobile adapter driver: the same calls and byte layouts as the desktop
    /// driver access, with the device's id and the user's bus settings in the connection string.
    /// </summary>
    public class RP1210NetMobile : RP1210NetBase
    {
        /// <summary>
        /// Room for a whole 2048-byte NVM log in one DM16, with its count byte and the frame header.
        /// </summary>
        private const short RxBufferSize = 4096;
        private const int TimestampWeight = 1000;

        private readonly IRp1210Api _api;
        private short _clientId;

        public RP1210NetMobile(IRp1210Api api, DiscoveredDevice device, ConnectionPreferences preferences)
        {
            _api = api;
            Preference = new RP1210Preference
            {
                Dll = device.Name,
                DeviceId = short.Parse(device.Address),
                ConnectionString = $"J1939:Baud={preferences.BaudRate},Channel={preferences.Channel}"
            };
        }

        public override short ClearRxBuffer()
        {
            var buffer = new byte[RxBufferSize];
            short length;
            do
            {
                length = _api.ReadMessage(_clientId, buffer, RxBufferSize, 0);
            } while (length > 0);
            return length;
        }

        public override RP1210NetReturn ClientConnect()
        {
            var ret = Result(_api.ClientConnect(0, Preference.DeviceId, Preference.ConnectionString, 0, 0, 0));
            if (ret.Status == RPStatus.Ok)
            {
                _clientId = ret.ReturnCode;
                IsConnected = true;
            }
            return ret;
        }

        public override RP1210NetReturn ClientDisconnect()
        {
            IsConnected = false;
            var status = _api.ClientDisconnect(_clientId);
            // A client that is already gone is not a failure.
            return Result(status == (short)RPStatus.InvalidClientId ? (short)0 : status);
        }

        public override void Dispose()
        {
        }

        public override RP1210NetReturn EnableEcho(bool echo)
        {
            var ret = Command(Rp1210Commands.SetEchoTransmittedMessages, new[] { (byte)(echo ? 1 : 0) });
            if (ret.Status == RPStatus.Ok)
            {
                EchoEnabled = echo;
            }
            return ret;
        }

        public override RP1210HardwareStatusInfo GetHardwareStatus()
        {
            var info = new byte[16];
            _api.GetHardwareStatus(_clientId, info, 16, 1);
            return new RP1210HardwareStatusInfo
            {
                HardwareLocated = info[0] & 0x01,
                HardwareInternal = info[0] & 0x02,
                HardwareExternal = info[0] & 0x04,
                HardwareNumberOfClients = info[1],
                J1939Activated = info[2] & 0x01,
                J1939TrafficDetected = info[2] & 0x02,
                J1939BusOff = info[2] & 0x04,
                J1939NumberOfClients = info[3]
            };
        }

        public override RP1210NetReturnRx J1939MsgRx()
        {
            return Receive(1);
        }

        public override RP1210NetReturnRx J1939MsgRxNonBlocking()
        {
            return Receive(0);
        }

        public override RP1210NetReturn J1939MsgTx(J1939TxMsgType txMsg)
        {
            var frame = Driver.RP1210API.J1939TxFrame(txMsg);
            return Result(_api.SendMessage(_clientId, frame, (short)frame.Length, 0, 1));
        }

        /// <summary>
        /// The address, the tool's eight-byte NAME and the blocking flag.
        /// </summary>
        public override RP1210NetReturn ProtectJ1939Address(byte address)
        {
            return Command(Rp1210Commands.ProtectJ1939Address, new byte[] { address, 0xed, 0x5f, 0x84, 0x17, 0x00, 0x81, 0x00, 0x00, 0x00 });
        }

        public override string ReadVersion()
        {
            var parts = new[] { new byte[256], new byte[256], new byte[256], new byte[256] };
            _api.ReadVersion(parts[0], parts[1], parts[2], parts[3]);
            return Encoding.ASCII.GetString(parts[0]).TrimEnd('\0') + "." + Encoding.ASCII.GetString(parts[1]).TrimEnd('\0');
        }

        public override RP1210NetReturn SetAllFilterStatesToPass()
        {
            return Command(Rp1210Commands.SetAllFilterStatesToPass, new byte[0]);
        }

        public override RP1210NetReturn SetMessageFilteringForJ1939SourceAddress(byte sourceAddress)
        {
            return Command(Rp1210Commands.SetMessageFilteringForJ1939, new byte[] { 0x04, 0, 0, 0, 0, sourceAddress, 0 });
        }

        protected override RP1210NetReturn Command(Rp1210Commands command, byte[] data)
        {
            return Result(_api.SendCommand((short)command, _clientId, data, (short)data.Length));
        }

        /// <summary>
        /// 0 to 127 is success (a client id for ClientConnect); above is a driver error code.
        /// </summary>
        private RP1210NetReturn Result(short status)
        {
            if (status >= 0 && status <= 127)
            {
                return new RP1210NetReturn { Status = RPStatus.Ok, ReturnCode = status };
            }
            return new RP1210NetReturn { Status = status.ToRPStatus(), ReturnCode = status, ErrorString = ErrorText(status) };
        }

        private string ErrorText(short status)
        {
            var text = new byte[256];
            var found = _api.GetErrorMsg(Math.Abs(status), text) == 0;
            return $"Error #:{status}. " + (found ? Encoding.ASCII.GetString(text).TrimEnd('\0') : "No Description Available");
        }

        private RP1210NetReturnRx Receive(short block)
        {
            var buffer = new byte[RxBufferSize];
            var length = _api.ReadMessage(_clientId, buffer, RxBufferSize, block);
            if (length < 0)
            {
                return new RP1210NetReturnRx { Status = length.ToRPStatus(), ReturnCode = length, ErrorString = ErrorText(length) };
            }
            if (length == 0)
            {
                return new RP1210NetReturnRx { Status = RPStatus.Ok };
            }

            var msg = Driver.RP1210API.ParseJ1939RxFrame(buffer, length, EchoEnabled, TimestampWeight);
            return new RP1210NetReturnRx { Status = RPStatus.Ok, ReturnCode = length, RxMessage = msg };
        }
    }
}
