using System.IO;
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
    }
}
