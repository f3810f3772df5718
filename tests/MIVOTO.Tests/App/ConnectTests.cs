using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MIVOTO.RP1210;
using MIVOTO.RP1210.API;
using Xunit;

namespace MIVOTO.Tests.App
{
    [Collection("Bus")]
    public class ConnectTests
    {
        [Fact]
        public void ConnectsToTheChosenControllerAndListsItsDiagnostics()
        {
            using (var app = App.WithAdapter())
            {
                app.Run("click controllerInfoButton");
                Assert.Contains("TextView loading_text", app.Screen);
                var dialog = app.WaitFor("Multiple Controllers Found");
                Assert.Contains("[0] 4B", dialog);
                Assert.Contains("[1] 4C", dialog);

                app.Run("dialog 1");
                var screen = app.WaitFor("TabLayout connectedTabLayout [Diagnostics] History Info");

                Assert.Contains("TextView txtCode \"05--02\"", screen);
                Assert.Contains("TextView txtDescription \"Coolant temperature sensor high\"", screen);
                Assert.Contains("TextView txtStatus \"ACTIVE\"", screen);
                Assert.DoesNotContain("03--07", screen);
            }
        }

        [Fact]
        public void BackOnTheControllerChoiceLeavesTheProgressScreen()
        {
            using (var app = App.WithAdapter())
            {
                app.Run("click controllerInfoButton");
                app.WaitFor("Multiple Controllers Found");

                app.Run("back");
                var screen = app.WaitFor("Button controllerInfoButton");
                Assert.DoesNotContain("loading_text", screen);
            }
        }

        [Theory]
        [InlineData("Gone Adapter", "Adapter Gone Adapter Not Found")]
        [InlineData("USB-Link B", "Connection error")]
        public void ConnectFailuresShowTheirAlertAndLeaveTheProgressScreen(string adapter, string alert)
        {
            using (var app = new App("dlaName", adapter, "pref_chooserAlt", "1"))
            {
                app.Run("click controllerInfoButton");

                app.WaitFor(alert);
                var screen = app.Run("dialog Ok");
                Assert.Contains("Button controllerInfoButton", screen);
                Assert.DoesNotContain("loading_text", screen);
            }
        }

        [Fact]
        public void ABusWithoutControllersEndsInTheNoControllersAlert()
        {
            using (var app = App.WithAdapter())
            {
                Comm.Bus.Fresh("adapter nuln2r32 1 yes\ncontroller 0x30 01 00 80 17 00 3A 00 00\n");

                app.Run("click controllerInfoButton");

                app.WaitFor("Unable to find any MIVOTO devices.");
                Assert.DoesNotContain("crash", app.Screen);
            }
        }

        /// <summary>
        /// The adapter session of a second discovery, of a disconnect before any controller is
        /// chosen, and of a connect whose diagnostics read fails (the file has no section D) ends.
        /// </summary>
        [Fact]
        public async Task EveryAdapterSessionIsClosedWhenItIsReplacedDisconnectedOrFails()
        {
            Comm.Bus.Fresh();
            var comm = new MIVOTO.Mobile.Comm.Comm(Lin.LinBus.Compat, null);
            var progress = new Progress<string>();
            var adapters = new[] { 1, 2, 3 }.Select(x => new RP1210Net(new RP1210Preference { Dll = "rp1210", DeviceId = 1 })).ToList();

            Assert.True((await comm.InitializeAndFindDevices(adapters[0], progress)).IsOk);
            Assert.True((await comm.InitializeAndFindDevices(adapters[1], progress)).IsOk);
            Assert.False(adapters[0].IsConnected);
            Assert.True(await comm.TryDisconnectAsync());
            Assert.False(adapters[1].IsConnected);

            var found = await comm.InitializeAndFindDevices(adapters[2], progress);
            Assert.False((await comm.ConnectToDevice(found.Controllers[0], progress)).IsOk);
            Assert.False(comm.IsConnected);
            Assert.False(adapters[2].IsConnected);
        }
    }
}
