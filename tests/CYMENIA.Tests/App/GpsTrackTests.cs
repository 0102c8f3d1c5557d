using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using SQLite;
using Xunit;

namespace CYMENIA.Tests.App
{
    public class GpsTrackTests
    {
        /// <summary>
        /// The GPS and a fitness machine connected, a free session recorded on the trainer page with a
        /// target power typed into its target tile: the trainer's power follows the target and the
        /// session is saved with the moving positions.
        /// </summary>
        [Fact]
        public void ASessionWithLocationOnStoresItsPositionsAndTheTrainerFollowsTheTargetPower()
        {
            using (var app = new HostApp())
            {
                app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                app.Run(StartTests.SetupSteps);
                app.Environment["CYMENIA_SIM_DEVICES"] = "fitnessmachine";
                var scan = app.Run("tab Devices", "wait 4")[^1];
                var gps = HostApp.Number(scan, "label \"GeoLocation (GPS)\"") + 2;
                var trainer = HostApp.Number(scan, "label \"SmartBike 6120\"") + 2;
                var setup = HostApp.Number(app.Run("tab Devices", "wait 4", $"tap {gps}", "answer OK", "wait 3", $"tap {trainer}", "wait 5", "tab Record", "wait 2")[^1], "button \"Setup\"");

                // Free protocol, athlete, details; start, 120 W into the target tile, ride, pause, finish, save.
                var screens = app.Run("wait 5", $"tap {setup}", "wait 2", "tap 21", "wait 1", "tap 12", "wait 1",
                    "type 4 GPS ride", "pick 6 Cycling", "tap 10", "wait 3", "tap 27", "wait 2", "tap 3", "answer 120",
                    "wait 15", "tap 27", "wait 1", "tap 28", "wait 2", "tap 34", "wait 2", "answer OK");
                Assert.Contains("[27] button \"Start\"", screens[11]);
                Assert.Matches("Trainer Target\"\\n\\s+\\[5\\] label \"120\"", screens[15]);
                Assert.Contains("[FeedPage]", screens[^1]);
                Assert.DoesNotContain("! ", app.Errors);

                var db = Directory.GetFiles(Path.Combine(app.AppDir, "files", "DB"), "*-default-VO2Data.db").Single();
                using (var connection = new SQLiteConnection(db))
                {
                    var data = JObject.Parse(connection.ExecuteScalar<string>("select DataBlob from SessionDataDTO"));
                    double[] Values(int type) => data["measurements"].Where(m => (int)m["device"] == type).SelectMany(m => m["points"]).Select(p => (double)p["v"]).ToArray();
                    var power = Values(22);
                    Assert.True(power.Length >= 10 && Math.Abs(power.Last() - 120) <= 12, string.Join(",", power));
                    // Latitude and longitude in pairs, near the route's start and moving.
                    var latitude = Values(29);
                    var longitude = Values(28);
                    Assert.True(latitude.Length >= 2 && latitude.Length == longitude.Length, string.Join(",", latitude));
                    Assert.All(latitude.Zip(longitude), p => Assert.True(Math.Abs(p.First - 47.07) < 0.01 && Math.Abs(p.Second - 15.44) < 0.01));
                    Assert.True(latitude.Distinct().Count() > 1 && longitude.Distinct().Count() > 1);
                }
            }
        }
    }
}
