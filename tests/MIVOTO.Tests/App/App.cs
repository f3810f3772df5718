using System;
using System.IO;
using AndroidHost;
using Xunit;

namespace MIVOTO.Tests.App
{
    /// <summary>
    /// Runs the app on the Android stand-in with a fresh data folder. The host and the stand-in
    /// bus are one per process, so app tests share the "Bus" collection.
    /// </summary>
    public sealed class App : IDisposable
    {
        private readonly Host _host = new Host();
        public readonly string Data = Path.Combine(Path.GetTempPath(), "fendevan-" + Guid.NewGuid().ToString("N"));

        public App()
        {
            Environment.SetEnvironmentVariable("FENDEVAN_DATA", Data);
            Screen = _host.Start();
        }

        public string Screen { get; private set; }

        public string Run(params string[] commands)
        {
            foreach (var command in commands)
            {
                Screen = _host.Run(command);
            }
            return Screen;
        }

        public void Dispose()
        {
            _host.Dispose();
            Directory.Delete(Data, true);
        }
    }
}
