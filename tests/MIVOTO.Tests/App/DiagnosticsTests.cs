using System.IO;
using Xunit;

namespace MIVOTO.Tests.App
{
    [Collection("Bus")]
    public class DiagnosticsTests
    {
        [Fact]
        public void DiagnosticsShowStatusColoursAndAgeAndRefreshFromTheController()
        {
            using (var app = App.WithAdapter())
            {
                var screen = app.Connect(0);

                Assert.Contains("TextView txtStatus \"ACTIVE\" color=#FFFFFFFF background=#FFFF0000", screen);
                Assert.Contains("TextView txtStatus \"HISTORY\" color=#FFFFFFFF background=#FF444444", screen);
                Assert.Contains("TextView txtTimeDetails \"15% Active. Started 10 hours ago.\"", screen);
                Assert.Matches("Refreshed \\d+ seconds ago", app.WaitFor("seconds ago"));

                app.Run("swipe main_content");
                Assert.Contains("04--01", app.WaitFor(" second ago"));
            }
        }

        [Fact]
        public void ClearingAsksFirstThenEmptiesTheListOnTheController()
        {
            using (var app = App.WithAdapter())
            {
                app.Connect(0);

                app.Run("click clearDiagnostics");
                Assert.Contains("Clear Diagnostics?", app.Screen);
                Assert.Contains("03--07", app.Run("dialog No"));

                app.Run("click clearDiagnostics", "dialog Yes");
                var screen = app.WaitFor("No Diagnostics :-)");
                Assert.DoesNotContain("03--07", screen);
                Assert.Contains("No Diagnostics :-)", app.Run("swipe main_content"));
            }
        }

        [Fact]
        public void AFaultOpensItsTroubleshootingAndAnalysis()
        {
            using (var app = App.WithAdapter())
            {
                app.Connect(0);

                var troubleshoot = app.Run("item recyclerView 0");
                Assert.Contains("TextView diagDetail0 \"03--07  Fan 1 speed feedback missing while commanded on\"", troubleshoot);
                Assert.Contains("Check the fan connector and wiring.", troubleshoot);

                var analysis = app.Run("tab diag_detail_viewpager 1");
                Assert.Contains("TextView diagAnalysisTotalHoursValue \"20:00:00\"", analysis);
                Assert.Contains("TextView diagAnalysisOccuranceCount \"2\"", analysis);
                Assert.Contains("TextView diagAnalysisPercentActive \"15.00%\"", analysis);
                Assert.True(File.Exists(Path.Combine(app.Data, "diagGaugeView.png")));

                Assert.Contains("TabLayout connectedTabLayout", app.Run("up"));
            }
        }

        [Fact]
        public void InfoTabShowsTheControllerAndItsDashboard()
        {
            using (var app = App.WithAdapter())
            {
                app.Connect(1);

                var screen = app.Run("tab connectedViewPager 2");

                Assert.Contains("TextView details \"TMCB01000124\"", screen);
                Assert.Contains("TextView details \"S1500-00051-001\"", screen);
                Assert.Contains("TextView details \"CP03\"", screen);
                Assert.True(File.Exists(Path.Combine(app.Data, "controllerInfoImageView.png")));
            }
        }
    }
}
