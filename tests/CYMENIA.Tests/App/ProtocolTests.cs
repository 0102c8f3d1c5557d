using Xunit;

namespace CYMENIA.Tests.App
{
    public class ProtocolTests
    {
        private static int Power(string screen) =>
            int.Parse(System.Text.RegularExpressions.Regex.Match(screen, "label \"Power\"\\s+\\[\\d+\\] label \"(\\d+)\"").Groups[1].Value);

        /// <summary>
        /// A graded exercise test with 0.5 min steps, recorded with the analyzer and the fitness machine:
        /// the fitness machine's reported power follows the
        /// step target (ProtocolTrainerSyncService).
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

                var screens = app.Run($"tap {setup}", "wait 2", "tap 3", "wait 2", "pick 13 0.5 min", "pick 20 0.5 min", "tap 35", "wait 1",
                    "tap 12", "wait 1", "type 4 Step", "pick 6 Cycling", "tap 10", "wait 2", "tap 6", "wait 15", "tap 9", "wait 1",
                    "tap 4", "tap 7", "wait 1", "tap 7", "tap 10", "wait 1", "tap 6", "wait 2", "tap 41", "wait 40");
                Assert.InRange(Power(screens[^1]), 30, 50);
            }
        }
    }
}
