/*
 * Drives the app through HostApp, where every Run starts a fresh process over the same app folder,
 * so each run replays the steps back to the screen it needs. Element numbers read from one run's
 * screens are reused in later runs that repeat those steps.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace CYMENIA.Tests.App
{
    public class DevicesTests
    {
        [Fact]
        public void ScannedDevicesConnectSendLiveValuesTakeSettingsAndReconnectWhenPreferred()
        {
            using (var app = new HostApp())
            {
                // Setup runs with no simulated devices; the variable is changed before later runs
                // because each process reads its environment when it starts.
                app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                app.Run(StartTests.SetupSteps);

                // The analyzer and the heart-rate strap come into range: the scan lists them.
                app.Environment["CYMENIA_SIM_DEVICES"] = "analyzer,heartrate";
                var scan = app.Run("tab Devices", "wait 4")[^1];
                Assert.Contains("label \"Tap to connect\"", scan);
                // The tap target is the element numbered two after the device's name label on the
                // scan screen.
                var analyzer = HostApp.Number(scan, "label \"PeldeTix VO2") + 2;
                var strap = HostApp.Number(scan, "label \"HRM Strap") + 2;

                var screens = app.Run("tab Devices", "wait 4", $"tap {analyzer}", "wait 4", $"tap {strap}", "wait 4", "tab Record", "wait 3");
                // screens[6] follows the wait after tapping the strap; splitting on the label and
                // subtracting one counts the Connected labels, two here.
                Assert.Equal(2, screens[6].Split("label \"Connected\"").Length - 1);
                var record = screens[^1];
                Assert.Contains("label \"HRM Strap", record);
                // The analyzer's breath state comes from its notifications.
                Assert.True(record.Contains("label \"Inhaling\"") || record.Contains("label \"Exhaling\""), record);
                var userPiece = HostApp.Number(record, "picker \"User Piece\"");

                // Next start: both were connected by the user, so both reconnect on their own.
                screens = app.Run("wait 12", "tab Devices", "wait 1", "tab Record", "wait 1", $"pick {userPiece} Large", "wait 1",
                    "tab Devices", "wait 1", $"tap {strap}", "wait 2");
                // screens[3] is the Devices tab after its wait, before anything is tapped in this
                // run, so both devices reconnected on their own.
                Assert.Equal(2, screens[3].Split("label \"Connected\"").Length - 1);
                // screens[6] is the screen right after picking Large, where the analyzer reports
                // the venturi size it was given.
                Assert.Contains("[PeldeTix VO2 5C30] venturi size set to 2", screens[6]);
                Assert.Contains("picker \"User Piece\" = \"Large\"", screens[7]);
                // A disconnect by the user takes the strap off the preferred devices.
                Assert.Equal(1, screens[^1].Split("label \"Connected\"").Length - 1);
                var config = File.ReadAllText(Path.Combine(app.AppDir, "files", "config.json"));
                // The capture is the content of the preferredDevices $values array; the next
                // assertion accepts one quoted entry with no comma.
                var preferred = Regex.Match(config, "\"preferredDevices\":\\{[^}]*\"\\$values\":\\[([^\\]]*)\\]").Groups[1].Value;
                Assert.Matches("^\"[^\",]+\"$", preferred);

                // The analyzer's More Info page: its flow calibration row puts the device in flow calibration.
                record = app.Run("wait 12", "tab Record", "wait 1")[^1];
                var moreInfo = "tap " + HostApp.Number(record, "button \"More Info\"");
                // The More Info page is read once for the Flow Calibration row's number; the next
                // run repeats the same steps before tapping it.
                var page = app.Run("wait 12", "tab Record", "wait 1", moreInfo, "wait 2")[^1];
                screens = app.Run("wait 12", "tab Record", "wait 1", moreInfo, "wait 2",
                    "tap " + (HostApp.Number(page, "label \"Flow Calibration\"") + 1), "answer Yes", "wait 2");
                // The device's line may come on the answer's screen or on the wait after it, so
                // both are searched.
                Assert.Contains("[PeldeTix VO2 5C30] state set to 3", screens[^2] + screens[^1]);
                Assert.Contains("label \"Select the calibration syringe:\"", screens[^1]);
            }
        }

        [Fact]
        public void AdvertisementOnlyMoxyConnectsAndFeedsItsTile()
        {
            using (var app = new HostApp())
            {
                app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                app.Run(StartTests.SetupSteps);

                // The Moxy is read from its advertisements alone: its manufacturer data feeds the tile.
                app.Environment["CYMENIA_SIM_DEVICES"] = "moxy";
                var scan = app.Run("tab Devices", "wait 4")[^1];
                var moxy = HostApp.Number(scan, "label \"Moxy 0311\"") + 2;
                // screens[4] follows the wait after tapping the Moxy; the last screen must show
                // the SmO2 label followed by a label of digits and dots.
                var screens = app.Run("tab Devices", "wait 4", $"tap {moxy}", "wait 2", "tab Record", "swipe 1 left", "tap 19", "tap 25",
                    "tap 1", "tap 14", "toggle 5", "toggle 8", "back", "back", "wait 3");
                Assert.Contains("label \"Connected\"", screens[4]);
                Assert.Matches(@"label ""SmO2""\n +\[\d+\] label ""[\d.]+""", screens[^1]);
            }
        }
    }
}
