/*
 * Holds the settings one RP1210 session runs with: DLL path, timestamp weight, client id, tool and
 * device ids, echo flag, protocol type, the discovered vendor list and the API handle. Every
 * constructor sets the protocol to J1939_MAP and turns echo off; only the default constructor
 * falls back to a timestamp weight of 1000 and an empty path.
 */
using System.Collections.Generic;
using MIVOTO.Core;
using MIVOTO.RP1210.API;

namespace MIVOTO.RP1210.Contracts.Messages
{
    public class RP1210_Session
    {
        private string _dllPath;
        private int _timeStampWeight;
        private short _clientId;
        private RP1210Net _rp1210API;

        // default ctor

        public RP1210_Session()
        {
            _dllPath = string.Empty;
            _timeStampWeight = 1000;
            // Only this constructor sets the client id to -1; the two-argument constructor leaves
            // it at 0.
            _clientId = -1;
            ProtocolType = MIVOTOProtocolType.J1939_MAP;
            IsEchoEnabled = false;
        }

        public RP1210_Session(int timeStampWeight, string dllPath, short clientId)
        {
            _timeStampWeight = timeStampWeight;
            // The constructors write the field directly, so unlike the DllPath setter they keep a
            // null path as given.
            _dllPath = dllPath;
            _clientId = clientId;
            ProtocolType = MIVOTOProtocolType.J1939_MAP;
            IsEchoEnabled = false;
        }

        public RP1210_Session(int timeStampWeight, string dllPath)
        {
            _timeStampWeight = timeStampWeight;
            _dllPath = dllPath;
            ProtocolType = MIVOTOProtocolType.J1939_MAP;
            IsEchoEnabled = false;
        }

        // access to actions on RP1210 api calls
        public IRP1210Net RP1210API { get; set; }

        public int TimeStampWeight
        {
            get => _timeStampWeight;
            set => _timeStampWeight = value;
        }

        public short ClientSessionId
        {
            get => _clientId;
            set => _clientId = value;
        }

        public string DllPath
        {
            get => _dllPath;
            set
            {
                // A null assigned here is stored as an empty string.
                if (value != null) _dllPath = value;
                else _dllPath = string.Empty;
            }
        }

        public byte ToolId { get; set; }

        public byte DeviceId { get; set; }

        public bool IsEchoEnabled { get; set; }

        public MIVOTOProtocolType ProtocolType { get; set; }

        public IEnumerable<RP1210IniInfoType> RP1210DLAs { get; set; }
    }
}
