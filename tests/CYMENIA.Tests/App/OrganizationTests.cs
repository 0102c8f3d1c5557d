using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.IO.Devices.Devices.Simulated;
using CYMENIA.Tests.Cloud;
using CYMENIA.Tests.Core;
using Xunit;
using static CYMENIA.Tests.App.AthleteTests;

namespace CYMENIA.Tests.App
{
    /// <summary>
    /// Organizations (a second one needs a cloud sign-in), and an athlete moved between them.
    /// The move's sessions are written with the core's services, so the class runs in their collection.
    /// </summary>
    [Collection("Core")]
    public class OrganizationTests
    {
        /// <summary>
        /// First run signed in on the setup's cloud step: the organization list (the new account has
        /// none), FIRST then SECOND created there, an athlete in SECOND on the profile step, then the
        /// setup's remaining steps to the main tabs.
        /// </summary>
        static string[] SignedInSetup(string email, string first, string second, string athlete) => new[]
        {
            "wait 2", "tap 5", "wait 1", "tap 3", "answer " + email, "wait 1", "tap 3", "wait 1", "tap 3", "wait 1", "tap 9", "wait 2",
            "tap 1", "answer " + first, "wait 3", "tap 4", "wait 2", "tap 1", "answer " + second, "wait 3", "tap 1", "answer " + athlete, "wait 2",
            "tap 20", "wait 1", "tap 5", "wait 1", "answer Accept", "answer Allow", "answer Allow", "answer Allow", "answer Allow",
            "tap 8", "wait 1", "tap 5", "wait 3", "answer OK",
        };

        [Fact]
        public void OrganizationsAreCreatedEditedAndPickedAndTheAthleteListFollows()
        {
            using (var server = new CloudServerProcess())
            using (var app = new HostApp())
            {
                app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                app.Environment["CYMENIA_CLOUD_URL"] = server.Url;
                app.Run(SignedInSetup("org@example.com", "Club Sud", "Club Nord", "Cara Nord"));

                // An empty name creates nothing; the second organization becomes current with no athletes;
                // it is renamed on its profile page; picking the first one again lists its athlete.
                var screens = app.Run("wait 2", "tab 3", "wait 1", "tap 8", "wait 2", "tap 1", "answer OK", "wait 1", "tap 1", "answer Club Ost",
                    "wait 3", "tap 4", "wait 2", "tap 12", "wait 2", "type 2 Club Ost Team", "wait 1", "back", "wait 2", "tap 6", "wait 2");

                Assert.Contains("label \"Club Nord\"", screens[3]);
                Assert.Contains("Minimum 3 characters", screens[6]);
                Assert.Equal(3, screens[7].Split("button \"Select\"").Length);
                Assert.Contains("No athletes found", screens[11]);
                Assert.Contains("entry \"Club Ost\"", screens[14]);
                Assert.Contains("label \"Club Ost Team\"", screens[19]);
                Assert.Contains("label \"Club Nord\"", screens.Last());
                Assert.Contains("label \"Cara Nord\"", screens.Last());
                Assert.Equal(new[] { "Club Nord", "Club Ost Team", "Club Sud" }, Column(app, "select Name from OrganizationDTO order by Name", true));
                Assert.Equal(new[] { "Default (Offline)" }, Column(app, "select Name from OrganizationDTO", false));
                Assert.Contains("Club Ost Team", File.ReadAllText(Path.Combine(server.DataFolder, "store.json")));

                // After a restart Club Nord and Cara are current.
                screens = app.Run("wait 2", "tab 3", "wait 1");
                Assert.Contains("label \"Club Nord\"", screens[3]);
                Assert.Contains("label \"Cara Nord 0kg\"", screens[3]);
                Assert.DoesNotContain("! ", app.Errors);
            }
        }

        [Fact]
        public async Task AthleteMovesToTheOtherOrganizationWithItsSessions()
        {
            using (var server = new CloudServerProcess())
            using (var app = new HostApp())
            {
                app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                app.Environment["CYMENIA_CLOUD_URL"] = server.Url;
                app.Run(SignedInSetup("move@example.com", "Club Sud", "Club Nord", "Ben Lund"));
                await RecordTwoSessionsAsync(app);

                var screens = app.Run("wait 2", "tab 3", "wait 1", "tap 3", "answer Move or Copy Athlete", "wait 2",
                    "pick 6 Move the Athlete, and related sessions", "pick 8 Club Sud", "wait 2", "tap 10", "answer Yes", "wait 5", "answer OK",
                    "wait 3", "tap 9", "wait 2");

                Assert.Contains("label \"2 Sessions Recorded\"", screens[3]);
                Assert.Contains("Moving Complete", screens[12]);
                Assert.Contains("label \"Club Sud\"", screens.Last());
                Assert.Contains("label \"2 Sessions Recorded\"", screens.Last());
                var sud = Column(app, "select Id from OrganizationDTO where Name = ?", true, "Club Sud").Single();
                Assert.Equal(new[] { "Club Nord|1", "Club Sud|0" }, Column(app,
                    "select o.Name || '|' || a.Deleted from AthleteDTO a join OrganizationDTO o on o.Id = a.OrganizationId order by o.Name", true));
                var ben = Column(app, "select Id from AthleteDTO where OrganizationId = ?", true, sud).Single();
                Assert.Equal(new[] { "one", "two" }, Column(app,
                    "select Name from SessionMetaDTO where AthleteId = ? and OrganizationId = ? and Deleted = 0 order by Name", true, ben, sud));
                Assert.Equal(2, Column(app, "select Id from SessionDataDTO where AthleteId = ? and Deleted = 0", true, ben).Length);
                Assert.DoesNotContain("! ", app.Errors);
            }
        }

        /// <summary>
        /// Two completed sessions for the current athlete, written by the app's own session manager
        /// over the signed-in user's database (opened under the offline name, which the core's
        /// services use).
        /// </summary>
        static async Task RecordTwoSessionsAsync(HostApp app)
        {
            var userDb = Database(app, true);
            var offlineDb = Database(app, false);
            File.Move(offlineDb, offlineDb + ".aside");
            File.Move(userDb, offlineDb);
            try
            {
                var core = await CoreServices.StartAsync(app.AppDir);
                try
                {
                    var athlete = core.Athletes.Current;
                    Assert.Equal("Ben Lund", athlete.Name);
                    await core.ConnectSimulatedAsync<SimulatedHeartRateDevice>();
                    foreach (var name in new[] { "one", "two" })
                    {
                        var session = await core.Sessions.CreateNewSessionAsync(athlete, null);
                        session.Name = name;
                        Assert.True(await session.StartRecordingAsync());
                        await Task.Delay(300);
                        session.UpdateElapsed();
                        await session.CompleteSessionAsync();
                        Assert.True(await session.SaveAsync());
                        await core.Sessions.UpdateCurrent(null);
                    }
                }
                finally
                {
                    await core.DisposeAsync(true);
                    // The simulated devices were on for this run only.
                    await CYMENIA.Data.ConfigurationManager.SaveAsync();
                }
            }
            finally
            {
                File.Move(offlineDb, userDb);
                File.Move(offlineDb + ".aside", offlineDb);
            }
        }
    }
}
