/*
 * Creates, edits, picks, deletes and restores athletes by scripted steps, then checks the screen
 * dumps and the AthleteDTO rows. Database selects the SQLite file under files/DB by whether
 * "-default-" is in its name, and Column reads one column from it; CloudSyncTests reuses Column
 * for the signed-in file. Index use shows that screens[n] is the screen after the nth step, with
 * screens[0] before any step, and each Run is a new start.
 */
using System.IO;
using System.Linq;
using SQLite;
using Xunit;

namespace CYMENIA.Tests.App
{
    /// <summary>Athletes, typed into the app as a user would.</summary>
    public class AthleteTests
    {
        /// <summary>The app's database: the offline one, or the signed-in user's own.</summary>
        internal static string Database(HostApp app, bool signedIn = false) =>
            Directory.GetFiles(Path.Combine(app.AppDir, "files", "DB"), "prod-*-VO2Data.db").Single(f => f.Contains("-default-") != signedIn);

        /// <summary>
        /// A new connection per call returns the first column of every row as text, in query order,
        /// with args bound to the ? marks in order; Database throws unless exactly one file
        /// matches.
        /// </summary>
        internal static string[] Column(HostApp app, string query, bool signedIn = false, params object[] args)
        {
            using (var db = new SQLiteConnection(Database(app, signedIn)))
            {
                return db.QueryScalars<string>(query, args).ToArray();
            }
        }

        [Fact]
        public void AthletesAreCreatedEditedPickedAndKeptAfterARestart()
        {
            using (var app = new HostApp())
            {
                app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                // Setup leaves Anna Test as the athlete that is already there, which the checks
                // below expect.
                app.Run(StartTests.SetupSteps);

                var screens = app.Run("wait 2", "tab 3", "wait 1", "tap 1", "wait 1", "tap 1", "answer Ben Lund", "wait 1",
                    "tap 2", "wait 1", "pick 7 1978-11-02", "wait 1", "type 10 71", "wait 1", "pick 11 inches", "wait 1",
                    "type 13 170.5", "wait 1", "pick 14 lbs", "wait 1", "type 19 Cyclist", "wait 1", "tap 1", "wait 2", "back", "wait 1",
                    "tap 1", "wait 1", "tap 9", "wait 1", "tap 2", "wait 1", "type 13 66", "wait 1", "type 19 Runner", "wait 1", "tap 1", "wait 2",
                    "back", "wait 1", "tap 1", "wait 1", "tap 14", "wait 1", "tab 1");

                // The step before was the wait after the name was answered, so Ben exists with no
                // weight yet and shows 0kg.
                Assert.Contains("label \"Ben Lund 0kg\"", screens[8]);
                Assert.Contains("label \"Anna Test\"", screens[28]);
                Assert.Contains("button \"Select\"", screens[28]);
                Assert.Contains("label \"Ben Lund\"", screens.Last());
                // Sorting by name puts Anna first, substr keeps the yyyy-MM-dd part of BirthDate,
                // and printf gives one decimal, so Anna's typed 66 reads 66.0.
                Assert.Equal(new[]
                {
                    "Anna Test|1990-05-01|Female|170|Centimeter|66.0|Kilogram|Runner",
                    "Ben Lund|1978-11-02|Male|71|Inch|170.5|Pound|Cyclist",
                }, Column(app, "select Name || '|' || substr(BirthDate, 1, 10) || '|' || Sex || '|' || Height || '|' || HeightUnit || '|' || " +
                    "printf('%.1f', Weight) || '|' || WeightUnit || '|' || Notes from AthleteDTO where Deleted = 0 order by Name"));

                // After a restart Ben is still current: the record tab and the athlete summary show him.
                screens = app.Run("wait 2", "tab 3", "wait 1");
                Assert.Contains("label \"Ben Lund\"", screens[1]);
                Assert.Contains("label \"Ben Lund 170.5lbs\"", screens[3]);
                Assert.Contains("label \"0 Sessions Recorded\"", screens[3]);
                Assert.DoesNotContain("! ", app.Errors);
            }
        }

        [Fact]
        public void DeletedAthleteComesBackWithUndo()
        {
            using (var app = new HostApp())
            {
                app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                app.Run(StartTests.SetupSteps);

                var screens = app.Run("wait 2", "tab 3", "wait 1", "tap 1", "wait 1", "tap 1", "answer Ben Lund", "wait 1", "tap 3",
                    "answer Delete Athlete", "wait 1", "answer Delete", "wait 3", "answer OK", "wait 1", "tap 3", "answer Undo Delete", "wait 2");

                // screens[9] comes after tap 3, the action list that offers Undo Delete next to
                // Delete Athlete.
                Assert.Contains("items: Move or Copy Athlete | Undo Delete | Delete Athlete | Cancel", screens[9]);
                Assert.Contains("Athlete deletion complete.", screens[13]);
                Assert.Contains("label \"Anna Test 65kg\"", screens[15]);
                Assert.Contains("The most recent deleted athlete was restored", screens.Last());
                // This query has no Deleted filter, so exactly two rows, both with 0, show that
                // the undo reverted the delete and added no row.
                Assert.Equal(new[] { "Anna Test|0", "Ben Lund|0" }, Column(app, "select Name || '|' || Deleted from AthleteDTO order by Name"));

                // Back on the create box creates nothing.
                screens = app.Run("wait 2", "tab 3", "wait 1", "tap 1", "wait 1", "tap 1", "back", "wait 1");
                Assert.Contains("label \"Ben Lund 0kg\"", screens[3]);
                // The second tap 1 opens the name dialog, and the following back closes it with no
                // answer.
                Assert.Contains("-- dialog \"Create Athlete\" --", screens[6]);
                Assert.Equal(new[] { "Anna Test|0", "Ben Lund|0" }, Column(app, "select Name || '|' || Deleted from AthleteDTO order by Name"));
                Assert.DoesNotContain("! ", app.Errors);
            }
        }
    }
}
