using System;
using System.IO;
using MIVOTO.Comm.J1939;
using MIVOTO.RP1210;
using MIVOTO.RP1210.API;
using Xunit;

namespace MIVOTO.Tests.Comm
{
    /// <summary>
    /// The stand-in bus is one per process and the adapter layer keeps static state, so tests
    /// that open it run one after another.
    /// </summary>
    [CollectionDefinition("Bus", DisableParallelization = true)]
    public class Bus
    {
        public static string StubFolder
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "MIVOTO.slnx")))
                {
                    dir = dir.Parent;
                }
                return Path.Combine(dir.FullName, "stubs", "rp1210");
            }
        }

        public static SystemComm Desktop(short deviceId = 1)
        {
            return new SystemComm(255, new RP1210Net(new RP1210Preference { Dll = "rp1210", DeviceId = deviceId }), null);
        }
    }
}
