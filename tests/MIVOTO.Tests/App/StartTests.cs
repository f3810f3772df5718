using Xunit;

namespace MIVOTO.Tests.App
{
    [Collection("Bus")]
    public class StartTests
    {
        [Fact]
        public void AppStartsOnTheHomeScreenAndOpensSettings()
        {
            using (var app = new App())
            {
                Assert.Contains("Button controllerInfoButton \"Controller Info\"", app.Screen);

                Assert.Contains("== SettingsActivity: Settings", app.Run("menu action_settings"));
                Assert.Contains("== MainActivity", app.Run("up"));
            }
        }
    }
}
