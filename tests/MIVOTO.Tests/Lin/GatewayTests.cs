using System.Linq;
using MIVOTO.Comm.J1939;
using MIVOTO.Comm.J1939.Gateway;
using MIVOTO.Core;
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.Diagnostics;
using MIVOTO.Core.Data.Legacy;
using MIVOTO.Core.Data.Legacy.Enums;
using MIVOTO.Data.History;
using Xunit;
using static MIVOTO.Tests.Lin.LinBus;

namespace MIVOTO.Tests.Lin
{
    [Collection("Bus")]
    public class GatewayTests
    {
        [Fact]
        public void FindsBothComponentsBehindTheGateway()
        {
            using (var comm = Open())
            {
                var gateway = Assert.Single(new FindControllersOnJ1939(comm, comm.ReceiveQueue).FindControllers(null).Controllers);
                comm.SetTargetId(gateway.Address);
                comm.GetControllerInfo().CompatibilityFile = Compat.FindCompatibilityFile(comm.ControllerInfo.CompatibilityNumber);
                comm.RefreshStack();
                Assert.Equal(MIVOTOProtocolType.MIVOTO_LIN_COMP_VIA_GATEWAY_CH1, comm.Protocol);

                var found = new MIVOTOLinkGatewayFindControllers(comm, new MIVOTOLinkFindControllers(comm)).Execute(null).Controllers.ToList();

                Assert.Equal(new[] { 2, 4 }, found.Select(x => (int)x.Address));
                Assert.Equal(new[] { "B1200-00400-001", "B1200-00401-003" }, found.Select(x => x.BaseSoftwarePN.ToString()));
                Assert.All(found, x => Assert.True(x.SupportsBlockData));
            }
        }

        [Fact]
        public void ReadsControllerInfoOverLabVIEWAndOverBlockData()
        {
            foreach (var blockData in new[] { false, true })
            {
                using (var comm = Connect(blockData))
                {
                    var infos = new uint[] { 2, 4 }.Select(x => { comm.SetTargetId(x); return comm.GetControllerInfo(); }).ToList();

                    Assert.Equal(new[] { "A1000F02", "A1000F04" }, infos.Select(x => x.CompatibilityNumber));
                    Assert.Equal(new[] { "B1200-00400-001", "B1200-00401-003" }, infos.Select(x => x.SoftwarePartNumber.ToString()));
                    Assert.Equal(new[] { "C1300-00110-001", "C1300-00111-002" }, infos.Select(x => x.ConfigurationPartNumber.ToString()));
                    Assert.Equal(new[] { "02000201", "02000204" }, infos.Select(x => x.ControllerBoardSerialNumber));
                    Assert.Equal(blockData ? 512u : 0u, infos[0].PageSize);
                }
            }
        }

        [Fact]
        public void ReadsComponentDiagnostics()
        {
            using (var comm = Connect())
            {
                comm.SetTargetId(2);
                Assert.Equal(new[] { "3 | 18 | True | 4 | 12 | 30 | 117 | 2 | 5", "5 | 8 | False | 1 | 3 | 0 | 42 | 1 | 20" },
                    ComponentDiagnostic.ReadComponentDiagnostics(comm).Select(x => x.ToString()));
            }
        }

        [Fact]
        public void HistorySnapshotHoldsTheComponentValues()
        {
            using (var comm = Connect())
            {
                comm.SetTargetId(2);
                comm.GetControllerInfo();
                var data = new Snapshot(comm, new ComponentHistoryDataStrategy(null, comm), "VIN1", "Yard", "1.0", "0", Compat, "Tablet", "tech", "Here", "")
                    .ExecuteSnapshot(null);

                Assert.Equal(new[] { 120.5, 5.25, 100.75 }, new[] { "Hours", "HotTime", "MotorRunningTime" }.Select(x => double.Parse(data.CoreData[x].Value)));
                var values = Assert.Single(data.AllData).Variables.ToDictionary(x => x.Name, x => x.Value);
                Assert.Equal(2000201, values["LV_SERIAL_NUMBER"]);
                Assert.Equal(1.5, values["LV_SW_VERSION"]);
                Assert.Equal(2, data.CompDiagnostics.Count);
            }
        }

        [Fact]
        public void HistorySnapshotFailsWhenAVariableCannotBeRead()
        {
            using (var comm = Connect())
            {
                comm.SetTargetId(2);
                var file = Compat.FindCompatibilityFile("A1000F02");
                file.Sections[0].Variables.Add(new CompatibilityVariable { VariableName = "L_LV_KOMPONENT_SWNUM", VariableNameRaw = "LV_KOMPONENT_SWNUM" });
                comm.GetControllerInfo().CompatibilityFile = file;
                var snapshot = new Snapshot(comm, new ComponentHistoryDataStrategy(null, comm), "VIN1", "Yard", "1.0", "0", Compat, "Tablet", "tech", "Here", "");

                Assert.Equal("All Data Not Retrieved Properly.", Assert.Throws<System.Exception>(() => snapshot.ExecuteSnapshot(null)).Message);
            }
        }

        [Fact]
        public void HistorySnapshotAgainOnTheSameStrategyHoldsTheNewValues()
        {
            using (var comm = Connect())
            {
                var strategy = new ComponentHistoryDataStrategy(null, comm);
                var serials = new uint[] { 2, 4 }.Select(x =>
                {
                    comm.SetTargetId(x);
                    comm.GetControllerInfo();
                    var data = new Snapshot(comm, strategy, "VIN1", "Yard", "1.0", "0", Compat, "Tablet", "tech", "Here", "").ExecuteSnapshot(null);
                    return Assert.Single(data.AllData).Variables.Single(v => v.Name == "LV_SERIAL_NUMBER").Value;
                }).ToList();

                Assert.Equal(new[] { 2000201.0, 2000204.0 }, serials);
            }
        }

        [Fact]
        public void LockedGatewayIsUnlockedWithTheKey()
        {
            using (var bus = new Listener())
            using (var comm = Connect())
            {
                comm.SetTargetId(2);
                Assert.Equal(MIVOTOStatusType.DataOK, comm.DataManager(Read(lv_cmd_t.LV_PART_NUMBER)).MivotoStatus);
                Assert.Equal(MIVOTOStatusType.DataOK, comm.DataManager(Read(lv_cmd_t.LV_SERIAL_NUMBER)).MivotoStatus);

                Assert.Equal(new[] { GatewayCommand.Seed, GatewayCommand.Unlocked, GatewayCommand.Response, GatewayCommand.Response },
                    bus.GatewayCommands().Select(x => (GatewayCommand)x));
            }
        }

        [Fact]
        public void LockedComponentIsUnlockedOverLabVIEW()
        {
            using (var comm = Connect())
            {
                // Component 4: every command, level 1 (seed read, then key).
                comm.SetTargetId(4);
                var partNumber = Read(lv_cmd_t.LV_PART_NUMBER);
                Assert.Equal(lv_action_t.LV_RSP_LOCKED, LvUtilities.UnBundleMessage(Raw(comm, partNumber.ToByteArray())).Action);
                var read = comm.DataManager(partNumber);
                Assert.Equal(MIVOTOStatusType.DataOK, read.MivotoStatus);
                Assert.Equal(0x96006443u, read.DataAsUInt32());
                Assert.Equal(lv_action_t.LV_RSP_SUCCESS_BLOCK_DATA, LvUtilities.UnBundleMessage(Raw(comm, partNumber.ToByteArray())).Action);

                // Component 2: writes, level 2 (the seed comes with the locked answer), factory only.
                comm.AccessInfo.AccessLevel = UserLevel.Factory;
                comm.SetTargetId(2);
                var write = new LabVIEWMessageType { Action = lv_action_t.LV_WRITE, Command = lv_cmd_t.LV_TOOL_NUMBER, Data = new lv_data_t { u32 = 7 } };
                Assert.Equal(lv_action_t.LV_RSP_LOCKED2, LvUtilities.UnBundleMessage(Raw(comm, write.ToByteArray())).Action);
                Assert.Equal(MIVOTOStatusType.DataOK, comm.DataManager(write).MivotoStatus);
                Assert.Equal(7u, comm.DataManager(Read(lv_cmd_t.LV_TOOL_NUMBER)).DataAsUInt32());
            }
        }

        [Fact]
        public void LockedComponentIsUnlockedOverBlockData()
        {
            using (var comm = Connect(blockData: true))
            {
                comm.AccessInfo.AccessLevel = UserLevel.Factory;
                foreach (var (address, status) in new[] { (4u, ComponentElinkBlockData.ComponentCommandStatus.LockedL1), (2u, ComponentElinkBlockData.ComponentCommandStatus.LockedL2) })
                {
                    comm.SetTargetId(address);
                    var page = Enumerable.Range(0, 512).Select(x => (byte)(x * address)).ToArray();
                    var write = new ComponentElinkBlockData { Command = ComponentElinkBlockData.ComponentCommand.Write, Address = 0x1000, ReadWriteLength = 512, Data = page };
                    Assert.Equal((byte)status, Raw(comm, write.ToByteArray().Single())[4]);

                    Assert.Equal(MIVOTOStatusType.DataOK, comm.DataManager(write).MivotoStatus);
                    var read = comm.DataManager(new ComponentElinkBlockData { Command = ComponentElinkBlockData.ComponentCommand.Read, Address = 0x1000, ReadWriteLength = 512 });
                    Assert.Equal(page, read.Data);
                }

                var outside = comm.DataManager(new ComponentElinkBlockData { Command = ComponentElinkBlockData.ComponentCommand.Read, Address = 0x2000, ReadWriteLength = 16 });
                Assert.Equal(MIVOTOStatusType.DataBAD, outside.MivotoStatus);
                Assert.Equal("INVALID_ADDRESS", outside.ErrorInformation);
            }
        }

        [Fact]
        public void LevelTwoLockWithoutFactoryAccessIsRefusedAndTheLinkGoesOn()
        {
            foreach (var blockData in new[] { false, true })
            {
                using (var comm = Connect(blockData))
                {
                    comm.SetTargetId(2);
                    var refused = blockData
                        ? comm.DataManager(new ComponentElinkBlockData { Command = ComponentElinkBlockData.ComponentCommand.Write, Address = 0x1000, ReadWriteLength = 512, Data = new byte[512] })
                        : comm.DataManager(new LabVIEWMessageType { Action = lv_action_t.LV_WRITE, Command = lv_cmd_t.LV_TOOL_NUMBER, Data = new lv_data_t { u32 = 7 } });

                    Assert.Equal(MIVOTOStatusType.DataBAD, refused.MivotoStatus);
                    Assert.Equal("Factory level access required.", refused.ErrorInformation);
                    Assert.Equal(3u, comm.DataManager(Read(lv_cmd_t.LV_TOOL_NUMBER)).DataAsUInt32());
                }
            }
        }

        [Fact]
        public void BlockDataOfTwoPagesIsWrittenAndReadWhole()
        {
            var bus = System.IO.File.ReadAllText(System.IO.Path.Combine(MIVOTO.Tests.Comm.Bus.StubFolder, "bus.txt")).Replace("bd 0x1000 pad 512\n", "bd 0x1000 pad 1024\n");
            using (var comm = Connect(blockData: true, bus: bus))
            {
                comm.SetTargetId(4);
                var pages = Enumerable.Range(0, 1024).Select(x => (byte)(x * 7)).ToArray();
                var write = new ComponentElinkBlockData { Command = ComponentElinkBlockData.ComponentCommand.Write, Address = 0x1000, ReadWriteLength = 1024, Data = pages };

                Assert.Equal(MIVOTOStatusType.DataOK, comm.DataManager(write).MivotoStatus);
                var read = comm.DataManager(new ComponentElinkBlockData { Command = ComponentElinkBlockData.ComponentCommand.Read, Address = 0x1000, ReadWriteLength = 1024 });
                Assert.Equal(pages, read.Data);
            }
        }

        [Fact]
        public void ComponentThatDoesNotAnswerEndsInTimeout()
        {
            foreach (var blockData in new[] { false, true })
            {
                using (var comm = Connect(blockData))
                {
                    comm.SetTargetId(206);
                    var response = blockData
                        ? comm.DataManager(new ComponentElinkBlockData { Command = ComponentElinkBlockData.ComponentCommand.HeaderRead })
                        : comm.DataManager(Read(lv_cmd_t.LV_PART_NUMBER));

                    Assert.Equal(MIVOTOStatusType.DataBAD, response.MivotoStatus);
                    Assert.StartsWith("No response from item at address 6 on Gateway", response.ErrorInformation);
                    if (blockData)
                    {
                        Assert.Throws<MIVOTODataLinkException>(() => comm.GetControllerInfo());
                    }
                }
            }
        }

        [Fact]
        public void FileWithoutALinProtocolBringsBackTheMapStack()
        {
            using (var comm = Connect())
            {
                comm.SetTargetId(2);
                var file = comm.GetControllerInfo().CompatibilityFile = Compat.FindCompatibilityFile("A1000F02");
                file.SoftwareInfo.CommProtocolList.Remove(MIVOTOProtocolType.MIVOTO_LIN_COMP_VIA_GATEWAY_CH1);
                comm.SetTargetId(Gateway);
                comm.RefreshStack();

                Assert.Equal(MIVOTOProtocolType.J1939_MAP, comm.Protocol);
                Assert.Equal("A1000E01", comm.GetControllerInfo().CompatibilityNumber);
            }
        }

        [Fact]
        public void GatewayTopologyListsTheComponentsOfTheAskedLinks()
        {
            using (var comm = Connect())
            {
                var topology = comm.DataManager(new ProtocolPacket(new GatewayMessage { Command = GatewayCommand.TopologyRequest, DataLink = GatewayDataLink.MIVOTOLink1 }));
                Assert.Equal(MIVOTOStatusType.DataOK, topology.MivotoStatus);
                Assert.Equal(new byte[] { 2, 4 }, topology.Data);
            }
        }

        /// <summary>
        /// A layer that keeps what is sent down to it.
        /// </summary>
        private class Wire : ProtocolLayer
        {
            public readonly System.Collections.Generic.List<IProtocolPacket> Sent = new System.Collections.Generic.List<IProtocolPacket>();

            public override void Transmit(IProtocolPacket txPacket)
            {
                lock (Sent) Sent.Add(txPacket);
            }
        }

        private class Top : ProtocolLayer
        {
        }

        private static T Stack<T>(T layer, Wire wire, Top top) where T : ProtocolLayer
        {
            layer.SetLowerLayer(wire);
            layer.SetUpperLayer(top);
            return layer;
        }

        [Fact]
        public void GatewaySecurityPassesUpRepliesThatAreNeitherSeedNorUnlocked()
        {
            var wire = new Wire();
            var top = new Top();
            var security = Stack(new GatewaySecurityLayer(), wire, top);
            var request = new ProtocolPacket(new byte[] { 1 });
            var invalid = new ProtocolPacket(new GatewayMessage { Command = GatewayCommand.InvalidCommand, Reason = GatewayReason.InvalidCommandByte });
            var response = new ProtocolPacket(new GatewayMessage { Command = GatewayCommand.Response });

            security.Transmit(request);
            security.ReceiveQueue.Add(invalid);
            Assert.True(top.ReceiveQueue.TryTake(out var up, 2000));
            Assert.Same(invalid, up);

            security.Transmit(request);
            security.ReceiveQueue.Add(new ProtocolPacket(new GatewayMessage { Command = GatewayCommand.Seed, SeedKey = 0x1234 }));
            security.ReceiveQueue.Add(new ProtocolPacket(new GatewayMessage { Command = GatewayCommand.Unlocked }));
            security.ReceiveQueue.Add(response);
            Assert.True(top.ReceiveQueue.TryTake(out up, 2000));
            Assert.Same(response, up);
            Assert.Equal(new object[] { GatewayCommand.Key, request.MessageBody },
                wire.Sent.Skip(2).Select(x => x.MessageBody is GatewayMessage gw ? gw.Command : x.MessageBody));
        }

        [Fact]
        public void GatewayThatNeverRepliesEndsTheRequestInTimeout()
        {
            var wire = new Wire();
            var top = new Top();
            using (var gateway = Stack(new MIVOTOLinkGatewayLayer(Gateway, 250), wire, top))
            {
                gateway.Transmit(new ProtocolPacket(new byte[] { 1 }));

                Assert.True(top.ReceiveQueue.TryTake(out var up, 5000));
                Assert.Equal(ProtocolPacketStatus.Timeout, up.Status);
                Assert.Equal("No response from Gateway.", up.ErrorString);
            }
        }
    }
}
