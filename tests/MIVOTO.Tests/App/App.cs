using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AndroidHost;
using MIVOTO.Tests.Comm;
using Xunit;

namespace MIVOTO.Tests.App
{
    /// <summary>
    /// Runs the app on the Android stand-in with a fresh data folder and a fresh copy of the
    /// stand-in bus. The host and the bus are one per process, so app tests share the "Bus"
    /// collection.
    /// </summary>
    public sealed class App : IDisposable
    {
        private readonly Host _host = new Host();
        public readonly string Data = Path.Combine(Path.GetTempPath(), "fendevan-" + Guid.NewGuid().ToString("N"));

        /// <param name="preferences">Preferences saved before the app starts, as name/value pairs.</param>
        public App(params string[] preferences)
        {
            Bus.Fresh();
            if (preferences.Length > 0)
            {
                var file = Path.Combine(Data, "shared_prefs", "com.mivoto.pelnoto_preferences.xml");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                new XElement("map", Enumerable.Range(0, preferences.Length / 2)
                    .Select(i => new XElement("string", new XAttribute("name", preferences[2 * i]), preferences[2 * i + 1]))).Save(file);
            }
            Environment.SetEnvironmentVariable("FENDEVAN_DATA", Data);
            Screen = _host.Start();
        }

        /// <summary>
        /// The app with the first adapter of the USB-Link card chosen.
        /// </summary>
        public static App WithAdapter()
        {
            return new App("dlaName", "USB-Link A", "pref_chooserAlt", "1");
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

        /// <summary>
        /// Lets the app work until the screen shows the text, or no longer shows it when gone is
        /// set (15 s at most).
        /// </summary>
        public string WaitFor(string text, bool gone = false)
        {
            var clock = Stopwatch.StartNew();
            while (Screen.Contains(text) == gone && clock.Elapsed < TimeSpan.FromSeconds(15))
            {
                Run("wait 200");
            }
            if (gone)
            {
                Assert.DoesNotContain(text, Screen);
            }
            else
            {
                Assert.Contains(text, Screen);
            }
            return Screen;
        }

        /// <summary>
        /// Connects to the controller at that row of the choose-a-controller dialog.
        /// </summary>
        public string Connect(int controller)
        {
            Run("click controllerInfoButton");
            WaitFor("Multiple Controllers Found");
            Run("dialog " + controller);
            return WaitFor("TabLayout connectedTabLayout");
        }

        public void Dispose()
        {
            _host.Dispose();
            Environment.SetEnvironmentVariable("FENDEVAN_LOCATION", null);
            Directory.Delete(Data, true);
        }
    }
}
