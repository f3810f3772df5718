using System.IO;
using MIVOTO.Comm.J1939;
using MIVOTO.Data.History;
using MIVOTO.RP1210;
using MIVOTO.RP1210.API;
using MIVOTO.Tests.Comm;
using MIVOTO.Tests.Core;
using Xunit;

namespace MIVOTO.Tests.History
{
    [Collection("Bus")]
    public class SnapshotTests
    {
        [Fact]
        public void FileWithoutTheWSectionTakesTheOtherNames()
        {
            var root = Path.GetDirectoryName(Path.GetDirectoryName(Bus.StubFolder));
            var xml = File.ReadAllText(Path.Combine(root, "011_FendeVan", "Assets", "Compatibilities", "A1000D09.compat.xml"))
                .Replace("name=\"W\"", "name=\"H\"").Replace("\"W_", "\"H_").Replace("H_Memmgr_WarrantyNvm_NumSaves", "H_Sw_Mem_NumSavesToNVM");
            Bus.Fresh(File.ReadAllText(Path.Combine(Bus.StubFolder, "bus.txt")).Replace("mem 0x8B 0x80", "mem 0x8C 0x80").Replace("pad 2048", "pad 512"));
            using (var comm = new SystemComm(255, new RP1210Net(new RP1210Preference { Dll = "rp1210", DeviceId = 1 }), null))
            {
                Assert.True(comm.Initilize().IsOk);
                comm.SetTargetId(0x4B);
                comm.GetControllerInfo().CompatibilityFile = CompatibilityTests.Load(xml);

                var data = new Snapshot(comm, new TmcHistoryDataStrategy(), "VIN1", "Yard", "1.0", "0", null, "Tablet", "tech", "Here", "").ExecuteSnapshot(null);

                Assert.Equal(new[] { "20", "", "37" }, new[] { data.CoreData["Hours"].Value, data.CoreData["PowerCycles"].Value, data.CoreData["NumOfNvmSaves"].Value });
                comm.Close();
            }
        }
    }
}
