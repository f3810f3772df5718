using System;
using MIVOTO.Core.Data.J1939;
using MIVOTO.RP1210.API;
using Driver = MIVOTO.Datalink.RP1210.API;

namespace MIVOTO.RP1210
{
    /// <summary>
    /// IRP1210Net over the desktop driver calls of RP1210API, with the preference's DLL and
    /// device id. A driver error comes back as Status Error with its text; nothing throws.
    /// </summary>
    public class RP1210Net : RP1210NetBase
    {
        private const int TimestampWeight = 1000;

        private short _clientId;

        public RP1210Net(RP1210Preference preference)
        {
            Preference = preference;
        }

        public override short ClearRxBuffer()
        {
            return Driver.RP1210API.ClearRxBuffer(_clientId, Preference.Dll);
        }

        public override RP1210NetReturn ClientConnect()
        {
            var ret = Call(() => Driver.RP1210API.ClientConnect(Preference.Dll, Preference.DeviceId));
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
            return Call(() => Driver.RP1210API.ClientDisconnect(_clientId, Preference.Dll));
        }

        public override void Dispose()
        {
            Driver.RP1210API.Dispose(Preference.Dll);
        }

        public override RP1210NetReturn EnableEcho(bool echo)
        {
            var ret = Call(() => Driver.RP1210API.EnableEcho(_clientId, Preference.Dll, echo));
            if (ret.Status == RPStatus.Ok)
            {
                EchoEnabled = echo;
            }
            return ret;
        }

        public override RP1210HardwareStatusInfo GetHardwareStatus()
        {
            var info = Driver.RP1210API.GetHardwareStatus(_clientId, Preference.Dll);
            return new RP1210HardwareStatusInfo
            {
                HardwareLocated = info.HardwareLocated,
                HardwareInternal = info.HardwareInternal,
                HardwareExternal = info.HardwareExternal,
                HardwareNumberOfClients = info.HardwareNumberOfClients,
                J1939Activated = info.J1939Activated,
                J1939TrafficDetected = info.J1939TrafficDetected,
                J1939BusOff = info.J1939BusOff,
                J1939NumberOfClients = info.J1939NumberOfClients
            };
        }

        public override RP1210NetReturnRx J1939MsgRx()
        {
            return Receive(() => Driver.RP1210API.J1939MsgRx(_clientId, Preference.Dll, EchoEnabled, TimestampWeight));
        }

        public override RP1210NetReturnRx J1939MsgRxNonBlocking()
        {
            return Receive(() => Driver.RP1210API.J1939MsgRxNonBlocking(_clientId, Preference.Dll, EchoEnabled, TimestampWeight));
        }

        public override RP1210NetReturn J1939MsgTx(J1939TxMsgType txMsg)
        {
            return Call(() => Driver.RP1210API.J1939MsgTx(_clientId, Preference.Dll, txMsg));
        }

        public override RP1210NetReturn ProtectJ1939Address(byte address)
        {
            return Call(() => Driver.RP1210API.ProtectJ1939Address(_clientId, Preference.Dll, address));
        }

        public override string ReadVersion()
        {
            Driver.RP1210API.ReadVersion(Preference.Dll);
            return string.Empty;
        }

        public override RP1210NetReturn SetAllFilterStatesToPass()
        {
            return Call(() => Driver.RP1210API.SetAllFilterStatesToPass(_clientId, Preference.Dll));
        }

        public override RP1210NetReturn SetMessageFilteringForJ1939SourceAddress(byte sourceAddress)
        {
            return Call(() => Driver.RP1210API.SetMessageFilteringForJ1939_SourceAddress(_clientId, Preference.Dll, sourceAddress));
        }

        protected override RP1210NetReturn Command(Rp1210Commands command, byte[] data)
        {
            return Call(() => Driver.RP1210API.SendCommand(_clientId, Preference.Dll, (Driver.Rp1210Commands)command, data));
        }

        private static RP1210NetReturn Call(Func<short> driverCall)
        {
            try
            {
                return new RP1210NetReturn { ReturnCode = driverCall(), Status = RPStatus.Ok };
            }
            catch (Exception e)
            {
                return new RP1210NetReturn { Status = RPStatus.Error, ErrorString = (e.InnerException ?? e).Message };
            }
        }

        private static RP1210NetReturnRx Receive(Func<J1939RxMsgType> driverCall)
        {
            try
            {
                var msg = driverCall();
                // A blank message (no source, no id) means nothing was waiting.
                var isMessage = msg.MsgSource != 0xFF || msg.MsgID != 0;
                return new RP1210NetReturnRx { Status = RPStatus.Ok, ReturnCode = (short)(isMessage ? msg.MsgData.Length + 10 : 0), RxMessage = isMessage ? msg : null };
            }
            catch (Exception e)
            {
                return new RP1210NetReturnRx { Status = RPStatus.Error, ErrorString = e.Message };
            }
        }
    }
}
