using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYMENIA.Tests.App
{
    public class DataboardTests
    {
        /// <summary>
        /// On the first databoard a tile is removed, one is made larger, a heart-rate value tile is added
        /// and the ventilation tile is changed from a value to a plot; the board is the same after a restart.
        /// </summary>
        [Fact]
        public void DataboardEditsAreKeptAfterARestart()
        {
            using (var app = new HostApp())
            {
                app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                app.Run(StartTests.SetupSteps);

                // Tiles: Ve 3, Rf 7, Tv 11, Elapsed 15, FeO2 19; a selected tile is drawn last with its buttons.
                var screens = app.Run("wait 2", "swipe 5 left", "tap 19", "tap 25", "tap 15", "tap 20", "tap 15",
                    "tap 1", "wait 1", "tap 6", "wait 1", "toggle 5", "toggle 8", "back", "wait 1",
                    "tap 4", "wait 1", "toggle 5", "toggle 13", "toggle 15", "back", "back", "wait 2");
                Assert.Contains("label \"FeO2\"", screens[2]);
                Assert.Contains("[25] button \"Remove\"", screens[3]);
                Assert.DoesNotContain("label \"FeO2\"", screens[4]);
                Assert.Contains("[20] button \"Larger\"", screens[5]);

                var board = app.Run("wait 2", "swipe 5 left")[^1];
                Assert.Contains("label \"HR\"", board);
                Assert.Matches("label \"Ve\"\\n\\s+\\[\\d+\\] <PlotView>", board);
                Assert.DoesNotContain("label \"FeO2\"", board);
                var config = JObject.Parse(File.ReadAllText(Path.Combine(app.AppDir, "files", "config.json")));
                var tiles = config["databoardList"]["$values"][0]["tiles"]["$values"].Select(t => $"{t["measurementType"]} {t["type"]} {t["size"]}").ToList();
                Assert.Equal(new[] { "respiratoryFrequency label 2,1", "tidalVolume label 4,1", "elapsed label 3,1", "heartRate label 1,1", "ventilation plot 1,1" }, tiles);
                Assert.DoesNotContain("! ", app.Errors);
            }
        }
    }
}
