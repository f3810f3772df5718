using System;
using System.IO;
using System.Linq;
using FileVault;
using Xunit;

namespace MIVOTO.Tests.App
{
    [Collection("Bus")]
    public class HistoryTests
    {
        private static App Connected(params string[] preferences)
        {
            var app = new App(new[] { "dlaName", "USB-Link A", "pref_chooserAlt", "1" }.Concat(preferences).ToArray());
            app.Connect(0);
            app.Run("tab connectedViewPager 1");
            return app;
        }

        private static string Download(App app, string vehicleId)
        {
            app.Run("click downloadHistory", "type histDataDLVehicleId " + vehicleId, "type histDataDLUser tech", "type histDataDLSiteLocation Depot", "menu cardDialogAccept");
            app.WaitFor("TextView fileCarrier \"" + vehicleId + "\"");
            return app.WaitFor("ProgressBar fileUploadProgress", gone: true);
        }

        private static string[] Saved(App app)
        {
            return Directory.GetFiles(Path.Combine(app.Data, "files", "historydata")).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void DownloadFormChecksItsFieldsThenSavesTheSnapshotAndItsMeta()
        {
            using (var app = Connected())
            {
                app.Run("click downloadHistory", "type histDataDLVehicleId VIN 1!", "type histDataDLUser tech", "type histDataDLSiteLocation Depot");
                Assert.Contains("error=\"Only A-Z, a-z or 0-9 are allowed.", app.Run("menu cardDialogAccept"));
                app.Run("type histDataDLSiteLocation ", "type histDataDLVehicleId VIN1");
                Assert.Contains("Toolbar histDataDLToolbar", app.Run("menu cardDialogAccept"));
                app.Run("type histDataDLSiteLocation Depot", "type histDataDLVehicleId ");
                Assert.Contains("Toolbar histDataDLToolbar", app.Run("menu cardDialogAccept"));
                app.Run("type histDataDLVehicleId VIN1");

                app.Run("type histDataDLSiteLocation Depot", "menu cardDialogAccept");
                var screen = app.WaitFor("Button morebutton");

                Assert.Contains("TextView fileCarrier \"VIN1\"", screen);
                var files = Saved(app);
                Assert.Equal(3, files.Length);
                var data = File.ReadAllText(Path.Combine(app.Data, "files", "historydata", files[0]));
                Assert.Contains("<Name>Hours</Name>\n      <Value>20</Value>", data);
                Assert.Contains("<Time>7200</Time>", data);
                Assert.EndsWith(".xml.meta", files[1]);

                var form = app.Run("click downloadHistory");
                Assert.Contains("EditText histDataDLUser text=\"tech\"", form);
                Assert.Contains("EditText histDataDLSiteLocation text=\"Depot\"", form);
            }
        }

        [Fact]
        public void AFailingDownloadShowsTheError()
        {
            using (var app = Connected())
            {
                Comm.Bus.Fresh(File.ReadAllText(Path.Combine(Comm.Bus.StubFolder, "bus.txt")).Replace("mem 0x91 0x80", "# mem 0x91 0x80"));
                app.Run("back", "back");
                app.Connect(0);
                app.Run("tab connectedViewPager 1");

                app.Run("click downloadHistory", "type histDataDLVehicleId VIN1", "type histDataDLUser tech", "type histDataDLSiteLocation Depot", "menu cardDialogAccept");

                var screen = app.WaitFor("Error Getting History");
                Assert.Contains("All Data Not Retrieved Properly.", screen);
                Assert.Contains("No History Data.", app.Run("dialog OK"));
            }
        }

        [Fact]
        public void SavedHistoryIsListedNewestFirstAndCanBeDeleted()
        {
            using (var app = Connected())
            {
                Download(app, "FIRST");
                app.Run("wait 1000");
                Download(app, "SECOND");

                var screen = app.Run("swipe main_content");
                Assert.True(screen.IndexOf("\"SECOND\"") < screen.IndexOf("\"FIRST\""));

                app.Run("item recyclerView 0 morebutton", "menu action_delete");
                Assert.Contains("\"SECOND\"", app.Run("dialog No"));
                app.Run("item recyclerView 0 morebutton", "menu action_delete");
                app.Run("dialog Yes");
                screen = app.WaitFor("\"SECOND\"", gone: true);
                Assert.Contains("\"FIRST\"", screen);

                app.Run("click deleteAllHistory", "dialog Yes");
                Assert.Contains("No History Data.", app.WaitFor("No History Data."));
                Assert.False(Directory.Exists(Path.Combine(app.Data, "files", "historydata")) && Saved(app).Any(x => x.EndsWith(".meta")));
            }
        }

        [Fact]
        public void UploadSendsBothFilesAndShareOffersTheLink()
        {
            var vault = Path.Combine(Path.GetTempPath(), "vault-" + Guid.NewGuid().ToString("N"));
            var server = FileVaultServer.Build(new[] { "--urls", "http://127.0.0.1:0" }, vault);
            server.StartAsync().Wait();
            var url = server.Urls.First() + "/AdvFileVault/api/Uploads/";
            try
            {
                using (var app = Connected("pref_fileVaultUrl", url))
                {
                    Download(app, "VIN1");

                    app.Run("item recyclerView 0 morebutton");
                    Assert.DoesNotContain("action_share", app.Screen);
                    app.Run("menu action_upload");
                    var screen = app.WaitFor("ImageView fileUploadImg");

                    Assert.Contains("Upload complete.", screen);
                    var stored = Directory.GetFiles(Directory.GetDirectories(vault).Single()).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal);
                    Assert.Equal(Saved(app).Where(x => x.StartsWith("VIN1")), stored);

                    app.Run("item recyclerView 0 morebutton");
                    Assert.DoesNotContain("action_upload", app.Screen);
                    screen = app.Run("menu action_share");
                    Assert.Matches("intent: .*SEND.*" + server.Urls.First() + "/AdvFileVault/api/Downloads/", screen.Replace("\n", " "));
                }
            }
            finally
            {
                server.StopAsync().Wait();
                Directory.Delete(vault, true);
            }
        }

        [Fact]
        public void UploadToAServerThatDoesNotAnswerLeavesTheRowUnchanged()
        {
            using (var app = Connected("pref_fileVaultUrl", "http://127.0.0.1:9/AdvFileVault/api/Uploads/"))
            {
                Download(app, "VIN1");

                app.Run("item recyclerView 0 morebutton", "menu action_upload");
                var screen = app.WaitFor("Upload Failed.");

                Assert.DoesNotContain("fileUploadImg", screen);
                app.Run("item recyclerView 0 morebutton");
                Assert.Contains("action_upload", app.Screen);
            }
        }
    }
}
