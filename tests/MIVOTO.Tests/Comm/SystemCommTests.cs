using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MIVOTO.Comm.J1939;
using MIVOTO.Core;
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.MAP;
using MIVOTO.Datalink.RP1210.API;
using MIVOTO.RP1210;
using MIVOTO.RP1210.API;
using MIVOTO.Tests.Core;
using Xunit;

namespace MIVOTO.Tests.Comm
{
    [Collection("Bus")]
    public class SystemCommTests
    {
        private static DataManagerResponse Read(SystemComm comm, byte space, uint obj)
        {
            return comm.DataManager(new MAPSession { Command = MAPCommand.Read, IsSpacialAddress = true, PointerExtSpace = space, PointerObject = obj });
        }

        [Fact]
        public void IniFilesListTheStandInDriver()
        {
            Environment.SetEnvironmentVariable("SystemRoot", Bus.StubFolder);

            var infos = RP1210INI.GetJ1939Information().ToList();

            Assert.Equal(new[] { "rp1210:1", "rp1210:2" }, infos.Select(x => x.PreferenceValueString));
        }

        /// <summary>
        /// A vendor file whose protocol names a missing device section is left out, the others
        /// still listed; a missing timestamp weight is 1000.
        /// </summary>
        [Fact]
        public void IniFilesWithAMissingEntryFallBack()
        {
            var root = Path.Combine(Path.GetTempPath(), "rp1210-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            File.Copy(Path.Combine(Bus.StubFolder, "rp1210.ini"), Path.Combine(root, "rp1210.ini"));
            File.WriteAllText(Path.Combine(root, "RP121032.ini"), "[RP1210Support]\nAPIImplementations=bad,rp1210\n");
            File.WriteAllText(Path.Combine(root, "bad.ini"), "[VendorInformation]\nName=Bad\nDevices=1\nProtocols=1\n[DeviceInformation1]\nDeviceID=1\n[ProtocolInformation1]\nProtocolString=J1939\nDevices=9\n");
            Environment.SetEnvironmentVariable("SystemRoot", root);
            try
            {
                Assert.Equal(new[] { "rp1210:1", "rp1210:2" }, RP1210INI.GetJ1939Information().Select(x => x.PreferenceValueString));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SystemRoot", Bus.StubFolder);
            }

            var info = new RP1210IniInfoType();
            info.SetTimeStampWeight(null);
            Assert.Equal(1000, info.TimeStampWeight);
        }

        [Fact]
        public void ConnectTriesTheNextDeviceWhenOneFails()
        {
            Bus.Fresh();
            var devices = new[] { 2, 1 }.Select(x => new RP1210IniInfoDevice { DeviceID = (short)x }).ToList();
            var vendor = new RP1210IniInfoType { Protocols = new[] { new RP1210IniInfoProtocol { ProtocolString = "J1939", Devices = devices } } };

            var client = RP1210API.TryRP1210ClientConnect(new[] { vendor }, "rp1210");

            Assert.InRange(client, (short)0, (short)127);
            RP1210API.ClientDisconnect(client, "rp1210");
        }

        private class AddressTaken : RP1210Net
        {
            public AddressTaken() : base(new RP1210Preference { Dll = "rp1210", DeviceId = 1 })
            {
            }

            public override RP1210NetReturn ProtectJ1939Address(byte address)
            {
                return new RP1210NetReturn { ErrorString = "Address in use" };
            }
        }

        [Fact]
        public void CloseDisconnectsAfterAFailedInitialize()
        {
            Bus.Fresh();
            var net = new AddressTaken();
            using (var layer = new RP1210ProtocolLayer(250, 0xFF, net, net.Preference))
            {
                Assert.Throws<MIVOTODataLinkException>(() => layer.Initialize());
                layer.Close();

                Assert.False(net.IsConnected);
            }
        }

        /// <summary>
        /// A non-spatial read of a 32-bit address that nobody answers is sent three times, each
        /// time with the top address byte in the extension byte.
        /// </summary>
        [Fact]
        public void RetriedRequestKeepsItsTopAddressByte()
        {
            using (var comm = Bus.Desktop())
            {
                var listener = new RP1210Net(new RP1210Preference { Dll = "rp1210", DeviceId = 1 });
                listener.ClientConnect();
                Assert.True(comm.Initilize().IsOk);
                comm.SetTargetId(0x60);

                var read = comm.DataManager(new MAPSession { Command = MAPCommand.Read, PointerObject = 0x12345678 });

                Assert.Equal(MIVOTOStatusType.DataBAD, read.MivotoStatus);
                var requests = new List<byte[]>();
                RP1210NetReturnRx rx;
                while ((rx = listener.J1939MsgRxNonBlocking()).ReturnCode > 0)
                {
                    if (rx.RxMessage.MsgPgn == 0xD900)
                    {
                        requests.Add(rx.RxMessage.MsgData.Skip(2).Take(4).ToArray());
                    }
                }
                listener.ClientDisconnect();
                comm.Close();
                Assert.Equal(3, requests.Count);
                Assert.All(requests, x => Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, x));
            }
        }

        [Fact]
        public void FindsControllersAndReadsInfoAndMemory()
        {
            using (var comm = Bus.Desktop())
            {
                Assert.True(comm.Initilize().IsOk);

                var found = new FindControllersOnJ1939(comm, comm.ReceiveQueue).FindControllers(null);

                Assert.Equal(new[] { 0x4B, 0x4C }, found.Controllers.Select(x => (int)x.Address).OrderBy(x => x));
                Assert.All(found.Controllers, x => Assert.Equal(ControllerFunction.TMC, x.Function));
                Assert.Single(new FindControllersOnJ1939(comm, comm.ReceiveQueue).FindControllers(new List<uint> { 0x4C }).Controllers);

                comm.SetTargetId(0x4B);
                var info = comm.GetControllerInfo();
                Assert.Same(info, comm.ControllerInfo);
                Assert.Equal("A1000D09", info.CompatibilityNumber);
                Assert.Equal("B1200-00345-002", info.SoftwarePartNumber.ToString());
                Assert.Equal("C1300-00100-003", info.ConfigurationPartNumber.ToString());
                Assert.Contains(new KeyValuePair<string, string>("Name - Software", "CS20MH 1.4.2"), info.ValidItems);

                var section = Read(comm, 0x8A, 0x80);
                Assert.Equal(MIVOTOStatusType.DataOK, section.MivotoStatus);
                Assert.Equal(CompatibilityTests.SectionD(), section.Data.Take(44));

                var unknown = Read(comm, 0x8A, 0x70);
                Assert.Equal(MIVOTOStatusType.DataBAD, unknown.MivotoStatus);
                Assert.Equal("OperationFailed: AddressingError_RequireMemoryExceededAvailableMemory", unknown.ErrorInformation);
                comm.Close();
            }
        }

        [Fact]
        public void LockedWriteUnlocksWithTheKeyAndChangesMemory()
        {
            using (var comm = Bus.Desktop())
            {
                Assert.True(comm.Initilize().IsOk);
                comm.SetTargetId(0x4C);
                var section = CompatibilityTests.Load()["D"];
                var before = Read(comm, 0x8A, 0x80).Data;

                var write = (MAPSession)MAPUtilities.GetWriteSession(section, new List<MIVOTOConvertDataChange> { new MIVOTOConvertDataChange("D_Diag_DTC[0]", "9") }, before);
                Assert.Equal(MIVOTOStatusType.DataOK, comm.DataManager(write).MivotoStatus);

                var after = new MIVOTOConvert(true).DecodeByteArray(Read(comm, 0x8A, 0x80).Data, section);
                Assert.Equal("9", after["D_Diag_DTC[0]"].ValueAsString);
                comm.Close();
            }
        }

        [Fact]
        public void AdapterThatDoesNotAnswerFailsInitialization()
        {
            using (var comm = Bus.Desktop(2))
            {
                var status = comm.Initilize();

                Assert.False(status.IsOk);
                Assert.Contains("Error connecting", status.ErrorInfo);
            }
        }
    }
}
