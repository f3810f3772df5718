using System;
using System.IO;
using System.Runtime.InteropServices;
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

        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// Sets a variable that the native stand-in reads (it does not see .NET's copy).
        /// </summary>
        public static void SetNative(string name, string value)
        {
            setenv(name, value, 1);
        }

        /// <summary>
        /// Points the stand-in at a new copy of a bus file (the default one unless given), so the
        /// next connection starts from its memory as written. The native code reads the variable
        /// itself, so it is set in the process environment.
        /// </summary>
        public static void Fresh(string text = null)
        {
            var path = Path.Combine(Path.GetTempPath(), "bus-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text ?? File.ReadAllText(Path.Combine(StubFolder, "bus.txt")));
            SetNative("RP1210_BUS", path);
        }

        /// <summary>
        /// A SystemComm over the desktop driver, on a fresh copy of the default bus.
        /// </summary>
        public static SystemComm Desktop(short deviceId = 1)
        {
            Fresh();
            return new SystemComm(255, new RP1210Net(new RP1210Preference { Dll = "rp1210", DeviceId = deviceId }), null);
        }
    }
}
