/*
 * Checks a firmware update on a simulated analyzer that reports an older version than the one the
 * app offers, across several app starts over the same app folder. Element numbers are read from
 * earlier screens and reused as tap targets in later runs, so they rely on the same screen layout
 * each time. A first attempt is made to fail by an environment variable that makes the simulated
 * bootloader drop a packet. With that variable removed, a second attempt is expected to finish,
 * and the analyzer reports the new version.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CYMENIA.Tests.App
{
    public class FirmwareUpdateTests
    {
        [Fact]
        public void AnOlderAnalyzerIsUpdatedOverDfuAndComesBackWithTheNewVersion()
        {
            using (var app = new HostApp())
            {
                app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                app.Run(StartTests.SetupSteps);

                app.Environment["CYMENIA_SIM_DEVICES"] = "analyzer";
                app.Environment["CYMENIA_SIM_ANALYZER_VERSION"] = "2.0.5";
                var screens = app.Run("tab Devices", "wait 4", "tab Settings");
                // `screens[2]` is the Devices screen after the scan wait, and `screens[3]` is the
                // Settings tab.
                var connect = HostApp.Number(screens[2], "label \"PeldeTix VO2") + 2;
                var update = HostApp.Number(screens[3], "button \"Update Firmware\"");

                // Settings offer the bundled 2.0.7 to the connected 2.0.5 analyzer.
                var offer = app.Run("tab Devices", "wait 4", $"tap {connect}", "wait 5", "tab Settings", $"tap {update}", "wait 8")[^1];
                Assert.Contains("(Step 3 of 6) Update Available", offer);
                Assert.Contains("Current Version: 2.0.5", offer);
                Assert.Contains("Available Version: 2.0.7", offer);
                var now = HostApp.Number(offer, "button \"Update Now\"");

                // The bootloader drops a data packet: the handler's checksum check fails the transfer.
                app.Environment["CYMENIA_SIM_DFU_REFUSE_PACKET"] = "5";
                var failed = app.Run("wait 8", "tab Settings", $"tap {update}", "wait 8", $"tap {now}", "wait 25", "tab Devices", "wait 2");
                Assert.Contains("A Problem occurred during update and has not been applied.", failed[^3]);
                Assert.Contains("firmware update data loss", failed[^3]);
                // The bootloader the update used is disconnected.
                Assert.Matches("label \"PeldeTix VO2 DFU\"\\n\\s*\\[\\d+\\] label \"Tap to connect\"", failed[^1]);

                // Without the refusal the same update and "Update Now" targets are used again.
                app.Environment.Remove("CYMENIA_SIM_DFU_REFUSE_PACKET");
                var commands = new List<string> { "wait 8", "tab Settings", $"tap {update}", "wait 8", $"tap {now}" };
                // Twenty-five one-second waits each return a screen, so a mid-transfer
                // "Updating..." screen can be caught; one long wait would show only the end.
                commands.AddRange(Enumerable.Repeat("wait 1", 25));
                // Going back and reopening the update page shows what the reconnected analyzer
                // reports after the update.
                commands.AddRange(new[] { "back", "wait 8", $"tap {update}", "wait 8" });
                screens = app.Run(commands.ToArray());
                Assert.Contains(screens, s => s.Contains("(Step 5 of 6) Updating...") && s.Contains("Progress"));
                Assert.Contains(screens, s => s.Contains("Update Complete"));
                // The analyzer reconnects on its own with the new firmware: nothing newer is left.
                Assert.Contains("Your device has the latest available firmware installed.", screens[^1]);
                Assert.Contains("Version: 2.0.7", screens[^1]);
            }
        }
    }
}
