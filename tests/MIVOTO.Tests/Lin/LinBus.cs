using System;
using System.Collections.Generic;
using System.Linq;
using MIVOTO.Comm.J1939;
using MIVOTO.Core;
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.Legacy;
using MIVOTO.Core.Data.Legacy.Enums;
using MIVOTO.RP1210;
using MIVOTO.RP1210.API;
using Xunit;

namespace MIVOTO.Tests.Lin
{
    /// <summary>
    /// Bus 2 of the stand-in (stubs/rp1210/bus.txt), reached by desktop device 3: gateway 0x30
    /// with LIN components 2 and 4 on link 1 and a silent one, 6, on link 2.
    /// </summary>
    public class LinBus : ICompatibilityFileHelper
    {
        public const short Device = 3;
        public const byte Gateway = 0x30;
        public static readonly LinBus Compat = new LinBus();

        public static SystemComm Open(string bus = null)
        {
            MIVOTO.Tests.Comm.Bus.Fresh(bus);
            var comm = new SystemComm(255, new RP1210Net(new RP1210Preference { Dll = "rp1210", DeviceId = Device }), Compat);
            Assert.True(comm.Initilize().IsOk);
            return comm;
        }

        /// <summary>
        /// As the app connects: the gateway's info over MAP, its compatibility file, then the stack
        /// that file's protocol list asks for.
        /// </summary>
        public static SystemComm Connect(bool blockData = false, string bus = null)
        {
            var comm = Open(bus);
            comm.SetTargetId(Gateway);
            var info = comm.GetControllerInfo();
            info.CompatibilityFile = Compat.FindCompatibilityFile(info.CompatibilityNumber);
            comm.SetSupportsBlockData(blockData);
            comm.RefreshStack();
            return comm;
        }

        public static LabVIEWMessageType Read(lv_cmd_t command)
        {
            return new LabVIEWMessageType { Action = lv_action_t.LV_READ, Command = command };
        }

        /// <summary>
        /// A raw exchange with the target (ReflashSupport), past the LabVIEW and block-data
        /// security handlers.
        /// </summary>
        public static byte[] Raw(SystemComm comm, byte[] request)
        {
            var response = comm.DataManager(new ProtocolPacket(request));
            Assert.Equal(MIVOTOStatusType.DataOK, response.MivotoStatus);
            return response.Data;
        }

        /// <summary>
        /// The gateway's own file lists the LIN protocol; a component's lists its history section.
        /// </summary>
        public CompatibilityFile FindCompatibilityFile(string compatibilityNumber)
        {
            var protocols = new CompatibilityFileSoftwareInfo { CommProtocolList = { MIVOTOProtocolType.J1939_MAP, MIVOTOProtocolType.MIVOTO_LIN_COMP_VIA_GATEWAY_CH1 } };
            var variables = new[] { "LV_SERIAL_NUMBER", "LV_SW_VERSION", "LV_CONFIG_CHECKSUM" }
                .Select(x => new CompatibilityVariable { VariableName = "L_" + x, VariableNameRaw = x, LabVIEWType = x == "LV_SW_VERSION" ? 1 : 0 }).ToList();
            return new CompatibilityFile(variables, compatibilityNumber, new CompatibilityFileOptions(), protocols);
        }

        public CompatibilityFile FindCompatibilityFile(string compatibilityNumber, string baseSoftwarePartNumber)
        {
            return FindCompatibilityFile(compatibilityNumber);
        }
    }

    /// <summary>
    /// A second client on bus 2 that sees every frame; connect it before the SystemComm.
    /// </summary>
    public sealed class Listener : IDisposable
    {
        private readonly RP1210Net _net = new RP1210Net(new RP1210Preference { Dll = "rp1210", DeviceId = LinBus.Device });

        public Listener()
        {
            _net.ClientConnect();
        }

        /// <summary>
        /// The commands of the gateway messages that the gateway sent, in order.
        /// </summary>
        public List<int> GatewayCommands()
        {
            var commands = new List<int>();
            RP1210NetReturnRx rx;
            while ((rx = _net.J1939MsgRxNonBlocking()).ReturnCode > 0)
            {
                if (rx.RxMessage.MsgPgn == 0xEF00 && rx.RxMessage.MsgSource == LinBus.Gateway)
                {
                    commands.Add(rx.RxMessage.MsgData[3]);
                }
            }
            return commands;
        }

        public void Dispose()
        {
            _net.ClientDisconnect();
        }
    }
}
