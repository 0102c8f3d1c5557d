using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SQLite;
using Xunit;

namespace CYMENIA.Tests.App
{
    public class StartTests
    {
        /// <summary>
        /// A first run from the first page through the setup steps (cloud skipped, an athlete profile
        /// filled in, devices, START), with no Bluetooth devices in range so the devices step keeps its
        /// numbers (START then says that no device is connected). The profile edits are a second apart,
        /// as a person makes them: each one saves the profile on its own.
        /// </summary>
        internal static readonly string[] SetupSteps =
        {
            "wait 2", "tap 5", "wait 1", "tap 9", "wait 1",
            "type 4 Anna Test", "wait 1", "pick 6 1990-05-01", "wait 1", "type 9 170", "wait 1",
            "type 12 65", "wait 1", "pick 16 Female", "wait 1", "tap 20", "wait 1",
            "tap 5", "wait 1", "answer Accept", "answer Allow", "answer Allow", "answer Allow", "answer Allow",
            "tap 8", "wait 1", "tap 5", "wait 3", "answer OK",
        };

        [Fact]
        public void FirstRunGoesThroughTheSetupStepsToTheMainTabsAndLaterRunsStartThere()
        {
            using (var app = new HostApp())
            {
                app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                var screens = app.Run(SetupSteps);

                Assert.Contains("[StartPage]", screens[0]);
                Assert.Contains("Create athlete profile", screens[1]);
                Assert.Contains("== Summit Cloud ==", screens[3]);
                Assert.Contains("[20] button \"NEXT\"", screens[5]);
                // Back on the progress view: cloud and profile are checked.
                Assert.Equal(2, Regex.Matches(screens[17], "icon_check.png").Count);
                Assert.Contains("[8] button \"NEXT\"", screens[24]);
                Assert.Contains("button \"START\"", screens[26]);
                Assert.Contains("Connected Devices Not Found", screens[28]);
                Assert.Contains("tabs: 1 Record", screens.Last());
                Assert.DoesNotContain("! ", app.Errors);

                var db = Directory.GetFiles(Path.Combine(app.AppDir, "files", "DB"), "*-default-VO2Data.db").Single();
                string athlete;
                using (var connection = new SQLiteConnection(db))
                {
                    Assert.Equal("Default (Offline)", connection.ExecuteScalar<string>("select Name from OrganizationDTO"));
                    Assert.Equal("Anna Test|Female|170|65|1990-05-01", connection.ExecuteScalar<string>(
                        "select Name || '|' || Sex || '|' || Height || '|' || cast(Weight as int) || '|' || substr(BirthDate, 1, 10) from AthleteDTO"));
                    athlete = connection.ExecuteScalar<string>("select Id from AthleteDTO");
                }
                Assert.Contains("\"userIdentification\":\"" + athlete + "\"", File.ReadAllText(Path.Combine(app.AppDir, "files", "config.json")));

                screens = app.Run("wait 2", "tab Athletes", "wait 1");

                Assert.Contains("tabs: 1 Record", screens[1]);
                Assert.DoesNotContain("[StartPage]", string.Join("", screens));
                Assert.Contains("label \"Anna Test 65kg\"", screens[3]);
            }
        }
    }
}
