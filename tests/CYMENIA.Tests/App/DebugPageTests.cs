/*
 * Walks the debug page: exports the offline database, clears it, imports, and opens the
 * measurement colours, then switches the Bluetooth simulation. The exported copy and the live file
 * are read through AthleteNames, and the screen dumps are checked for the pages reached.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using SQLite;
using Xunit;

namespace CYMENIA.Tests.App
{
    public class DebugPageTests
    {
        private static string[] AthleteNames(string db)
        {
            using (var connection = new SQLiteConnection(db))
            {
                return connection.QueryScalars<string>("select Name from AthleteDTO").ToArray();
            }
        }

        [Fact]
        public void DebugPageExportsClearsAndImportsTheDatabaseAndShowsTheMeasurementColors()
        {
            using (var app = new HostApp())
            {
                app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                // Setup ends on the Settings tab, so the last screen gives the number of the Debug
                // Settings button.
                var settings = app.Run(StartTests.SetupSteps.Concat(new[] { "tab Settings", "wait 1" }).ToArray())[^1];
                // Each Run starts the app again, so this step list is prefixed whenever the debug
                // page is needed.
                var open = new[] { "tab Settings", "wait 1", "tap " + HostApp.Number(settings, "button \"Debug Settings\""), "wait 1" };
                var debug = app.Run(open)[^1];
                // Button numbers are read from the first debug screen and are assumed to stay the
                // same on later starts.
                string Tap(string button) => "tap " + HostApp.Number(debug, $"button \"{button}\"");

                // Clearing sets up a new offline organization, which puts the tabs back at their first pages.
                var screens = app.Run(open.Concat(new[] { Tap("Export Database"), "wait 2", Tap("Clear Database"), "wait 2", "tab Athletes", "wait 1" })
                    .Concat(open).Concat(new[] { Tap("Import Database"), "wait 2", Tap("Measurement Colors"), "wait 1" }).ToArray());

                Assert.Contains("[DebugPage]", debug);
                // The export is shared as a zip of the offline file; Single requires exactly one.
                var shared = Directory.GetFiles(Path.Combine(app.AppDir, "outbox"), "*-default-VO2Data.db.zip", SearchOption.AllDirectories).Single();
                var exported = Path.Combine(app.AppDir, "exported.db");
                using (var zip = ZipFile.OpenRead(shared))
                {
                    zip.Entries.Single().ExtractToFile(exported);
                }
                // The export was taken before the clear, so it still holds only Anna Test.
                Assert.Equal(new[] { "Anna Test" }, AthleteNames(exported));
                // screens[10] follows the wait after the Athletes tab, after the clear.
                Assert.Contains("[AthleteProfilePage]", screens[10]);
                Assert.DoesNotContain("Anna Test", screens[10]);
                Assert.Contains("[MeasurementColorsPage]", screens.Last());
                Assert.Contains("label \"FeO2\"", screens.Last());
                Assert.DoesNotContain("! ", app.Errors);
                var db = Directory.GetFiles(Path.Combine(app.AppDir, "files", "DB"), "*-default-VO2Data.db").Single();
                Assert.Equal(new[] { "Placeholder Athlete" }, AthleteNames(db));

                // "Simulate Bluetooth" runs the next start over the simulated central, which lists no device in range.
                app.Environment["CYMENIA_SIM_DEVICES"] = "heartrate";
                Assert.Contains("label \"HRM Strap", app.Run("wait 2", "tab Devices", "wait 4")[^1]);
                // The switch is numbered one after its "Simulate Bluetooth" label.
                app.Run(open.Append("toggle " + (HostApp.Number(debug, "label \"Simulate Bluetooth\"") + 1)).Append("wait 1").ToArray());
                Assert.DoesNotContain("label \"HRM Strap", app.Run("wait 2", "tab Devices", "wait 4")[^1]);
            }
        }
    }
}
