using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SQLite;
using Xunit;

namespace CYMENIA.Tests.App
{
    public class ProtocolTests
    {
        private static int Power(string screen) =>
            int.Parse(System.Text.RegularExpressions.Regex.Match(screen, "label \"Power\"\\s+\\[\\d+\\] label \"(\\d+)\"").Groups[1].Value);

        /// <summary>
        /// A graded exercise test with 0.5 min steps (the step increment typed below its range is raised
        /// to the 10 W minimum), recorded with the analyzer and the fitness machine: the fitness machine's
        /// reported power follows the step target (ProtocolTrainerSyncService); skip next, previous (undo)
        /// and next again, each step change with its sound; the finished session stores the steps it went through.
        /// </summary>
        [Fact]
        public void AStepTestDrivesTheFitnessMachineToTheStepTarget()
        {
            using (var app = new HostApp())
            {
                app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                app.Run(StartTests.SetupSteps);
                app.Environment["CYMENIA_SIM_DEVICES"] = "analyzer,ftms";
                var scan = app.Run("tab Devices", "wait 4")[^1];
                var analyzer = HostApp.Number(scan, "label \"PeldeTix VO2") + 2;
                var trainer = HostApp.Number(scan, "label \"SmartBike") + 2;
                var setup = HostApp.Number(app.Run("tab Devices", "wait 4", $"tap {analyzer}", "wait 4", $"tap {trainer}", "wait 4", "tab Record", "wait 7")[^1], "button \"Setup\"");

                var screens = app.Run($"tap {setup}", "wait 2", "tap 3", "wait 2", "pick 13 0.5 min", "pick 20 0.5 min", "type 26 5", "tap 35", "wait 1",
                    "tap 12", "wait 1", "type 4 Step", "pick 6 Cycling", "tap 10", "wait 2", "tap 6", "wait 15", "tap 9", "wait 1",
                    "tap 4", "tap 7", "wait 1", "tap 7", "tap 10", "wait 1", "tap 6", "wait 2", "tap 41", "wait 40",
                    "tap 42", "answer Next Step", "tap 41", "wait 1", "tap 42", "answer Next Step", "wait 3", "tap 43", "wait 2", "tap 44", "wait 3", "tap 64", "wait 3");
                Assert.Contains("[26] entry \"10\"", screens[7]);
                Assert.InRange(Power(screens[29]), 30, 50);
                // After the skip the protocol board still shows its tiles, and the undo is offered.
                Assert.Matches("label \"Power\"\\s+\\[\\d+\\] label \"\\d+\"", screens[31]);
                Assert.Contains("[41] button \"Previous\"\n", screens[31]);
                Assert.DoesNotContain(screens, s => s.Contains("\n! "));
                Assert.True(screens.Count(s => s.Contains("[audio] playing")) >= 4, "a sound at the start, warm-up end, skip, undo and skip");

                var db = Directory.GetFiles(Path.Combine(app.AppDir, "files", "DB"), "*-default-VO2Data.db").Single();
                using (var connection = new SQLiteConnection(db))
                {
                    Assert.Equal("Complete", connection.ExecuteScalar<string>("select State from SessionMetaDTO"));
                    // Warm-up, step 1, step 1 again after the undo (at the time it resumed), step 2 at 40 + 10 W.
                    var steps = JObject.Parse(connection.ExecuteScalar<string>("select DataBlob from SessionDataDTO"))["protocolData"]
                        .Select(p => $"{(int)p["phaseType"]}:{(int)p["stepNumber"]}:{(float)p["value"]}");
                    Assert.Equal("5:1:40 0:1:40 0:1:40 0:2:50", string.Join(" ", steps));
                }
            }
        }
    }
}
