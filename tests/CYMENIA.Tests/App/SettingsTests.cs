/*
 * Checks that two settings chosen on the Settings tab show again on later runs and that the
 * analytics choice reaches config.json.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace CYMENIA.Tests.App
{
    public class SettingsTests
    {
        [Fact]
        public void ChosenSettingsAreKeptAcrossARestart()
        {
            using (var app = new HostApp())
            {
                // With no simulated devices SetupSteps keeps its element numbers.
                app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                var settings = app.Run(StartTests.SetupSteps.Concat(new[] { "tab Settings", "wait 1" }).ToArray())[^1];
                // Picker numbers are read from the last setup screen, not fixed.
                var speed = HostApp.Number(settings, "picker \"Speed Units\"");
                var analytics = HostApp.Number(settings, "picker \"Analytics\"");

                app.Run("tab Settings", "wait 1", $"pick {speed} Miles per Hour", "wait 0.5", $"pick {analytics} Disabled", "wait 1");
                var screen = app.Run("tab Settings", "wait 1")[^1];

                Assert.Contains("picker \"Speed Units\" = \"Miles per Hour\"", screen);
                Assert.Contains("picker \"Analytics\" = \"Disabled\"", screen);
                // The analytics choice must be stored in the config file, not only shown.
                Assert.Contains("\"disableAnalytics\":true", File.ReadAllText(Path.Combine(app.AppDir, "files", "config.json")));
            }
        }
    }
}
