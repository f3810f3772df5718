using System;
using System.Linq;
using Xunit;

namespace MIVOTO.Tests.App
{
    [Collection("Bus")]
    public class TechContactTests
    {
        private static App WithLocation(string location)
        {
            Environment.SetEnvironmentVariable("FENDEVAN_LOCATION", location);
            var app = new App();
            app.Run("click buttonTechContact");
            return app;
        }

        private static int Contacts(string screen)
        {
            return screen.Split('\n').Count(x => x.Contains("techServiceContact_Name"));
        }

        [Theory]
        [InlineData("45.0,-93.3,Minnesota", "Allow", "Minnesota", 2)]
        [InlineData("45.0,-93.3,Minnesota", "Deny", null, 3)]
        public void TheRegionOfTheDeviceNarrowsTheContactsOnceAllowed(string location, string answer, string region, int contacts)
        {
            using (var app = WithLocation(location))
            {
                Assert.Equal(3, Contacts(app.Screen));
                Assert.Contains("Permission request", app.Screen);

                app.Run("dialog " + answer);

                // The region is looked up without blocking the screen, so it shows a moment later.
                var screen = app.WaitFor("TextView textviewTechContactRegion" + (region == null ? "\n" : $" \"{region}\""));
                Assert.Equal(contacts, Contacts(screen));
            }
        }

        [Fact]
        public void CallAndEmailOpenTheirAppsOrSayWhatIsMissing()
        {
            using (var app = WithLocation(null))
            {
                app.Run("dialog Allow");

                Assert.Contains("intent: android.intent.action.DIAL data=tel:555-0101", app.Run("item recyclerView1 0 techContact_Call_Btn"));
                Assert.Contains("toast: No Phone Number Found.", app.Run("item recyclerView1 1 techContact_Call_Btn"));
                var email = app.Run("item recyclerView1 0 techContact_Email_Btn");
                Assert.Contains("Send Support Request", email);
                Assert.Contains("service@lakeside.example", email);
                Assert.Contains("toast: No Email Address Found.", app.Run("item recyclerView1 2 techContact_Email_Btn"));
            }
        }

        [Fact]
        public void TheHomeScreenOpensTheVendorContactPage()
        {
            using (var app = new App())
            {
                Assert.Contains("intent: android.intent.action.VIEW data=http://www.vendor-site.example/contact/email/", app.Run("click buttonContact"));
            }
        }
    }
}
