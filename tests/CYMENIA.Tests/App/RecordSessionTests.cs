using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using SQLite;
using Xunit;

namespace CYMENIA.Tests.App
{
    public class RecordSessionTests
    {
        /// <summary>
        /// The start-recording steps with the analyzer (2.0: tank and syringe calibrations) and the
        /// heart-rate strap, a recording with marks, a pause, the app sent to the background and back,
        /// then a restart: the session is restored, finished and saved with what the devices sent.
        /// The session-marks page and the finish page each go to the background and back while shown.
        /// </summary>
        [Fact]
        public void ACalibratedSessionIsRecordedRestoredAndSavedWithTheDevicesValues()
        {
            using (var app = new HostApp())
            {
                app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                app.Run(StartTests.SetupSteps);
                app.Environment["CYMENIA_SIM_DEVICES"] = "analyzer,heartrate";
                var scan = app.Run("tab Devices", "wait 4")[^1];
                var analyzer = HostApp.Number(scan, "label \"PeldeTix VO2") + 2;
                var strap = HostApp.Number(scan, "label \"HRM Strap") + 2;
                var setup = HostApp.Number(app.Run("tab Devices", "wait 4", $"tap {analyzer}", "wait 4", $"tap {strap}", "wait 4", "tab Record", "wait 2")[^1], "button \"Setup\"");

                // Free protocol, athlete, details, tank calibration, user piece, mask, syringe calibration;
                // then record, mark (a note and an RPE), pause, continue, background and back.
                var screens = app.Run("wait 5", $"tap {setup}", "wait 2", "tap 21", "wait 1", "tap 12", "wait 1",
                    "type 4 Morning ride", "pick 6 Cycling", "type 8 Easy spin", "tap 10", "wait 2",
                    "tap 6", "wait 15", "tap 9", "wait 1", "tap 4", "tap 7", "wait 1", "tap 7", "tap 10", "wait 1",
                    "tap 5", "wait 30", "tap 8", "wait 2",
                    "tap 27", "wait 6", "swipe 5 left", "wait 6",
                    "tap 2", "wait 1", "sleep", "wait 2", "resume", "wait 2", "tap 7", "answer Text Value", "type 8 Hill start",
                    "tap 10", "answer Number - RPE\\SPO2\\Lactate\\Other", "pick 11 RPE", "type 13 13", "tap 2", "wait 1",
                    "tap 24", "wait 1", "tap 23", "sleep", "wait 4", "resume", "wait 3");
                Assert.Contains("label \"Calibration complete.\"", screens[14]);
                Assert.Contains("label \"Mean volume: ", screens[24]);
                Assert.Contains("button \"Start\"", screens[26]);
                var plot = Regex.Match(screens[30], "VO2\\[mL/min\\]\"\\n\\s+\\[\\d+\\] <PlotView> \\[(\\d+) points, last ([\\d.]+)\\]");
                Assert.True(plot.Success, screens[30]);
                Assert.Contains("button \"Finish\"", screens[46]);
                var elapsed = Regex.Matches(string.Join("", screens.Skip(48)), "label \"00:(\\d\\d):(\\d\\d)\"").Select(m => int.Parse(m.Groups[1].Value) * 60 + int.Parse(m.Groups[2].Value)).ToList();
                Assert.True(elapsed.Last() > elapsed.First() + 5, "recording goes on in the background");

                // Next start: the session left recording is restored paused, to be continued or finished; it is finished and saved.
                screens = app.Run("wait 5", "answer OK", "wait 2", $"tap {setup + 2}", "wait 1", $"tap {setup + 3}", "wait 3",
                    "sleep", "wait 2", "resume", "wait 3", "tap 43", "wait 2", "answer OK", "wait 2");
                Assert.Contains("-- dialog \"Restored Session\" --", screens[1]);
                Assert.Contains($"[{setup + 1}] button \"Continue\"", screens[3]);
                Assert.Contains("[FinishSessionPage]", screens[7]);
                Assert.Contains("label \"Morning ride\"", screens[^1]);
                Assert.DoesNotContain("! ", app.Errors);

                var db = Directory.GetFiles(Path.Combine(app.AppDir, "files", "DB"), "*-default-VO2Data.db").Single();
                using (var connection = new SQLiteConnection(db))
                {
                    Assert.Equal("Morning ride|Easy spin|Cycling|Complete", connection.ExecuteScalar<string>(
                        "select Name || '|' || Notes || '|' || ActivityType || '|' || State from SessionMetaDTO"));
                    var devices = connection.ExecuteScalar<string>("select DevicesBlob from SessionMetaDTO");
                    Assert.Contains("\"PeldeTix VO2 5C30\"", devices);
                    Assert.Contains("\"HRM Strap 4217\"", devices);
                    var data = JObject.Parse(connection.ExecuteScalar<string>("select DataBlob from SessionDataDTO"));
                    double[] Values(int type) => data["measurements"].Where(m => (int)m["device"] == type).SelectMany(m => m["points"]).Select(p => (double)p["v"]).ToArray();
                    // The VO2 the plot last showed live is a recorded value; the strap's heart rate came about once a second.
                    var vo2 = double.Parse(plot.Groups[2].Value, CultureInfo.InvariantCulture);
                    Assert.Contains(Values(4), v => Math.Abs(v - vo2) < 0.01);
                    var heartRate = Values(17);
                    Assert.True(heartRate.Length >= 20 && heartRate.All(v => v >= 30 && v <= 230), string.Join(",", heartRate));
                    var log = data["logData"].Select(i => (string)i["type"] + ":" + (string)i["detail"] + ":" + (double)i["value"]).ToList();
                    Assert.Contains("SessionMark:Hill start:0", log);
                    Assert.Contains(log, i => i.StartsWith("SessionMarkRPE:") && i.EndsWith(":13"));
                    Assert.Contains(log, i => i.StartsWith("SessionPause:"));
                }
                // The marks the user added are the next session's mark fields.
                var config = File.ReadAllText(Path.Combine(app.AppDir, "files", "config.json"));
                Assert.Matches("\"type\":\"text\",\"label\":null\\},\\{[^}]*\"type\":\"rpe\"", config);
            }
        }
    }
}
