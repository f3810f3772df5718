using System;
using System.IO;
using System.Linq;
using MIVOTO.Tests.Comm;
using Xunit;

namespace MIVOTO.Tests.App
{
    [Collection("Bus")]
    public class SettingsTests
    {
        [Fact]
        public void TheChosenAdapterBaudRateAndChannelAreUsedByTheNextConnect()
        {
            var log = Path.GetTempFileName();
            Bus.SetNative("RP1210_LOG", log);
            try
            {
                using (var app = new App())
                {
                    app.Run("menu action_settings", "item list 0");
                    Assert.Equal(4, app.Screen.Split('\n').Count(x => x.Contains("TextView dlaDescription")));
                    app.Run("item chooserRecyclerView 3");
                    var devices = app.WaitFor("TextView cardText \"Inline-7 A\"");
                    Assert.DoesNotContain("Inline-7 B", devices);
                    Assert.DoesNotContain("No Adapters Found", devices);

                    app.Run("item chooseDetailRecyclerView 0");
                    Assert.Contains("Set Inline-7 A as Default Adapter?", app.Screen);
                    var settings = app.Run("dialog Set as Default");
                    Assert.Contains("ImageView dlaIcon image=inline7", settings);

                    app.Run("item list 2", "dialog 2", "item list 3", "dialog 1", "up", "click controllerInfoButton");
                    app.WaitFor("Multiple Controllers Found");

                    Assert.Contains("ClientConnect cil7r32 1 J1939:Baud=500,Channel=2", File.ReadAllText(log));
                }
            }
            finally
            {
                Bus.SetNative("RP1210_LOG", "");
                File.Delete(log);
            }
        }

        [Fact]
        public void ADriverWithNoAnsweringDeviceShowsNoAdaptersFound()
        {
            using (var app = new App())
            {
                Bus.Fresh("adapter cimr32 1 no\nadapter cimr32 2 no\n");

                app.Run("menu action_settings", "item list 0", "item chooserRecyclerView 2");

                var screen = app.WaitFor("No Adapters Found");
                Assert.DoesNotContain("cardText", screen);
            }
        }

        [Fact]
        public void TheAdapterIconListKeepsTheChoice()
        {
            using (var app = new App())
            {
                app.Run("menu action_settings", "item list 1");
                Assert.Contains("ImageView prefIconName image=inline7", app.Screen);

                var screen = app.Run("dialog 2");

                Assert.Contains("TextView summary \"The selected adapter is INLINE Mini\"", screen);
                var preferences = File.ReadAllText(Path.Combine(app.Data, "shared_prefs", "com.mivoto.pelnoto_preferences.xml"));
                Assert.Contains("<string name=\"AdapterKey\">inlinemini</string>", preferences);
                Assert.Contains("<string name=\"pref_adapterIcon\">2</string>", preferences);
            }
        }
    }
}
