/*
 * Runs a local cloud server process and one or two app folders that reach it through
 * CYMENIA_CLOUD_URL, scripts sign-up, sign-in, sync and account steps, and checks three views:
 * screen dumps, the server's store.json and each folder's signed-in SQLite file. Store re-reads
 * store.json on every call, so it shows only what the server has written by then. Rows in the two
 * folders are matched by the server's id, which the app keeps in each row's PrimaryId.
 */
using System.IO;
using System.Linq;
using CYMENIA.Tests.Cloud;
using Newtonsoft.Json.Linq;
using SQLite;
using Xunit;

namespace CYMENIA.Tests.App
{
    public class CloudSyncTests
    {
        /// <summary>
        /// connection.Query fills these properties from the selected columns by name, so the select
        /// must name Name and PrimaryId.
        /// </summary>
        private class AthleteRow
        {
            public string Name { get; set; }
            public string PrimaryId { get; set; }
        }

        private static JObject Store(CloudServerProcess server) =>
            JObject.Parse(File.ReadAllText(Path.Combine(server.DataFolder, "store.json")));

        [Fact]
        public void TwoAppFoldersShareOrganizationAndAthleteThroughTheServer()
        {
            using (var server = new CloudServerProcess())
            using (var first = new HostApp())
            using (var second = new HostApp())
            {
                first.Environment["CYMENIA_CLOUD_URL"] = server.Url;
                second.Environment["CYMENIA_CLOUD_URL"] = server.Url;

                // Sign up on the setup step, accept both agreements, create an organization and an athlete;
                // the height edit asks for a sync again (a request within the minimum delay of the last sync is dropped).
                var screens = first.Run("wait 2", "tap 5", "wait 1", "tap 5", "answer ann@example.com", "wait 1", "tap 3", "wait 1", "tap 3",
                    "wait 1", "tap 9", "wait 3", "tap 1", "answer Team Sync", "wait 3", "tap 1", "answer Ann Sync", "wait 6", "type 9 170", "wait 12");
                // screens[9] follows the second tap 3, the first screen that shows the signed-up
                // account.
                Assert.Contains("User: ann - Acc#", screens[9]);
                Assert.Contains("entry \"Ann Sync\"", screens.Last());
                var store = Store(server);
                Assert.Contains(store["Organizations"], o => (string)o["Body"]["Name"] == "Team Sync");
                Assert.Contains(store["Athletes"], a => (string)a["Body"]["Name"] == "Ann Sync");

                // The second folder signs in as the same person and picks the organization the server sent.
                screens = second.Run("wait 2", "tap 5", "wait 1", "tap 3", "answer ann@example.com", "wait 2", "tap 9", "wait 3");
                Assert.Contains("label \"Team Sync\"", screens.Last());
                // The tap target comes from the last screen dump, so it stays correct if the list
                // layout changes between runs.
                var select = HostApp.Number(screens.Last(), "button \"Select\"");
                // The second Run is a new start, so it walks back to the organization list before
                // the Select tap.
                screens = second.Run("wait 2", "tap 5", "wait 1", "tap 9", "wait 3", "tap " + select, "wait 3");
                Assert.Contains("label \"Ann Sync\"", screens.Last());
                // The signed-in database is the one file without "-default-" in its name; Single
                // throws if sign-in left none or several.
                var db = Directory.GetFiles(Path.Combine(second.AppDir, "files", "DB"), "prod-*-VO2Data.db").Single(f => !f.Contains("-default-"));
                using (var connection = new SQLiteConnection(db))
                {
                    var athlete = connection.Query<AthleteRow>("select Name, PrimaryId from AthleteDTO").Single();
                    Assert.Equal("Ann Sync", athlete.Name);
                    // A non-empty PrimaryId shows that the athlete row carries a server id and was
                    // not created locally.
                    Assert.False(string.IsNullOrEmpty(athlete.PrimaryId));
                }
            }
        }

        [Fact]
        public void SessionsCopiedToTheCloudOnOneAppFolderArriveWithTheirDataOnTheOther()
        {
            using (var server = new CloudServerProcess())
            using (var first = new HostApp())
            using (var second = new HostApp())
            {
                first.Environment["CYMENIA_CLOUD_URL"] = server.Url;
                second.Environment["CYMENIA_CLOUD_URL"] = server.Url;
                // Only the second folder runs without simulated devices.
                second.Environment["CYMENIA_SIM_DEVICES"] = "none";
                // The fixture data goes in before the first start, and the steps below copy that
                // offline athlete and its sessions into the new organization.
                SessionFixtures.Write(first.AppDir);

                // Sign up in the settings, create an organization, and copy the offline athlete and sessions into it.
                var screens = first.Run("wait 3", "answer Cancel", "tab Settings", "wait 1", "tap 2", "wait 1", "tap 5", "answer eve@example.com",
                    "wait 1", "tap 3", "wait 1", "tap 3", "wait 2", "tab Athletes", "wait 1", "tap 1", "answer Team Sync", "wait 3", "wait 1", "tap 6", "wait 10",
                    // Then request the account's deletion in the settings: a confirmed logout, then the request e-mail; signed out,
                    // the app asks for an offline organization and athlete (the progress dialog left over the pickers is dismissed).
                    "answer OK", "wait 1", "tab Settings", "wait 1", "tap 8", "wait 1", "tap 5", "answer Yes", "wait 8", "back",
                    "tap 9", "wait 2", "tap 14", "wait 2", "back", "wait 1");
                Assert.Contains("3 Sessions.", screens[18]);
                Assert.Contains("Process Completed", screens[21]);
                Assert.Contains("label \"User: eve - Acc#", screens[26]);
                Assert.Contains("dialog \"Logout\"", screens[28]);
                Assert.Contains("[SettingsPage]", screens.Last());
                Assert.Contains("button \"Cloud Account\"", screens.Last());
                Assert.DoesNotContain("User: eve", screens.Last());
                // The deletion request is written as message.txt somewhere under outbox; Single
                // requires exactly one such mail.
                var mail = File.ReadAllText(Directory.GetFiles(Path.Combine(first.AppDir, "outbox"), "message.txt", SearchOption.AllDirectories).Single());
                Assert.Contains("Subject: Delete Account Request - PeldeTix Cloud", mail);
                Assert.Contains("account details: User: eve - Acc#", mail);
                var store = Store(server);
                Assert.Equal(new[] { "Free Ride", "Resting Test", "Step Test" }, store["Sessions"].Select(s => (string)s["Body"]["Name"]).OrderBy(n => n));
                // Both id lists are sorted and compared item by item, so each session has exactly
                // one SessionData entry with the same id, and the counts match.
                Assert.Equal(store["Sessions"].Select(s => (long)s["Id"]).OrderBy(i => i), store["SessionData"].Select(s => (long)s["Id"]).OrderBy(i => i));

                // The second folder signs in as the same person on the setup steps, picks the organization and the athlete,
                // finishes the setup and opens the feed.
                var select = HostApp.Number(second.Run("wait 2", "tap 5", "wait 1", "tap 3", "answer eve@example.com", "wait 2", "tap 9", "wait 3").Last(), "label \"Team Sync\"") + 1;
                var feed = second.Run("wait 2", "tap 5", "wait 1", "tap 9", "wait 3", "tap " + select, "wait 5", "tap 10", "wait 2", "tap 20", "wait 1",
                    "tap 5", "wait 1", "answer Accept", "answer Allow", "answer Allow", "answer Allow", "answer Allow", "tap 8", "wait 1", "tap 5", "wait 3", "answer OK",
                    "tab Sessions", "wait 4").Last();
                Assert.Contains("Jason Old's Sessions", feed);
                // The feed is passed as the message, so a failure prints the whole screen.
                Assert.True(new[] { "Step Test", "Free Ride", "Resting Test" }.All(n => feed.Contains("label \"" + n + "\"")), feed);
                // The error text of both folders is joined so a single check covers them.
                Assert.DoesNotContain("! ", first.Errors + second.Errors);

                // Meta and measurement data rows on the second folder are those of the first, matched by the server's id.
                foreach (var id in store["Sessions"].Select(s => (long)s["Id"]))
                {
                    // Binds the server id as text to the ? mark and reads the signed-in file;
                    // Single requires exactly one row per id in each folder.
                    string Row(HostApp app, string sql) => AthleteTests.Column(app, sql, true, id.ToString()).Single();
                    var meta = "select Name || '|' || StartTime || '|' || PlanType || '|' || ProtocolPlanBlob || '|' || DevicesBlob from SessionMetaDTO where PrimaryId = ?";
                    Assert.Equal(Row(first, meta), Row(second, meta));
                    var data = "select DataBlob from SessionDataDTO where PrimaryId = ?";
                    // Checking for the "measurements" key first keeps the equality below from
                    // passing on two empty blobs.
                    Assert.Contains("\"measurements\"", Row(second, data));
                    Assert.Equal(Row(first, data), Row(second, data));
                }
            }
        }

        [Fact]
        public void RejectedTermsSignOutAndAreAskedAgainUntilAccepted()
        {
            using (var server = new CloudServerProcess())
            using (var app = new HostApp())
            {
                app.Environment["CYMENIA_CLOUD_URL"] = server.Url;

                var screens = app.Run("wait 2", "tap 5", "wait 1", "tap 5", "answer gate@example.com", "wait 1", "tap 4", "wait 1",
                    "tap 3", "answer gate@example.com", "wait 1", "tap 3", "wait 1", "tap 3", "wait 1");
                // The answered e-mail leads to the agreement page, and the next tap 4 leaves it
                // without accepting.
                Assert.Contains("[AgreementPage]", screens[5]);
                // A Login button two screens later shows that the rejection signed the user out.
                Assert.Contains("button \"Login\"", screens[7]);
                Assert.Contains("Terms of Use", screens[10]);
                Assert.Contains("Privacy Policy", screens[12]);
                Assert.Contains("label \"Connected\"", screens.Last());
                var accepted = (JObject)Store(server)["Accounts"]["gate@example.com"]["Accepted"];
                // The descending sort puts "TermsOfUse" before "Privacy", since T sorts after P,
                // so both agreements must have been recorded as accepted.
                Assert.Equal(new[] { "TermsOfUse", "Privacy" }, accepted.Properties().Select(p => p.Name).OrderByDescending(n => n));
            }
        }
    }
}
