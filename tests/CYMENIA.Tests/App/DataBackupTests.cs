/*
 * Builds an app folder in the older JSON-file layout with the app's own DTOs and writer, starts
 * the app on it, and checks through the offline SQLite file that the user, the session and its
 * measurements reached the database. A second test makes a backup zip, wipes the folder and
 * restores from the zip. Column reads only *-default-VO2Data.db, the offline file, and throws
 * unless there is exactly one.
 */
using System;
using System.IO;
using System.Linq;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Local.JSON;
using CYMENIA.Data.DataAccess.Local.JSON.DTO;
using CYMENIA.Data.DataAccess.Local.JSON.Transform;
using SQLite;
using Xunit;

namespace CYMENIA.Tests.App
{
    /// <summary>Local data migration from the JSON files, backup to a zip and restore.</summary>
    public class DataBackupTests
    {
        /// <summary>
        /// The app folder of an older version that stored its data in JSON files (written with the
        /// app's own writer from its DTOs), past its start pages.
        /// </summary>
        static void WriteJsonAppFolder(string appDir)
        {
            var files = Path.Combine(appDir, "files");
            // Creating Recordings/Data also creates every parent folder; Parent is Recordings,
            // which holds the meta file, while Data holds the measurement file of the same name.
            var recordings = Directory.CreateDirectory(Path.Combine(files, "Users", "u1", "Recordings", "Data")).Parent.FullName;
            var user = new UserDTO { Identification = "u1", Name = "Jason Old", Height = 180, Weight = 72.5f, BirthDate = new DateTime(1990, 4, 1) };
            // Wait blocks until each file is written, so all of them exist before the app starts.
            JSONFileStorage.SerializeAsync(Path.Combine(files, "config.json"), DataTransformer.Transform(new Configuration { ShowStartupPages = false })).Wait();
            JSONFileStorage.SerializeAsync(Path.Combine(files, "Users", "u1", "user.json"), user).Wait();
            JSONFileStorage.SerializeAsync(Path.Combine(recordings, "s1"), new SessionMetaDTO
            {
                Identification = "s1", Name = "Old Ride", UserForSession = user,
                StartTime = new DateTime(2020, 5, 1, 10, 0, 0), EndTime = new DateTime(2020, 5, 1, 10, 20, 0), ElapsedTime = TimeSpan.FromMinutes(20),
            }).Wait();
            // One heart-rate point at 1 s with value 120, the number the migration test later
            // looks for in DataBlob.
            var heartRate = new MeasurementDataDTO { MeasurementType = CYMENIA.Common.Data.MeasurementType.HeartRate };
            heartRate.DataPoints.Add(new MeasurementDataPointDTO { Time = TimeSpan.FromSeconds(1), Value = 120 });
            var data = new SessionDataDTO();
            data.Measurements.Add(heartRate);
            JSONFileStorage.SerializeAsync(Path.Combine(recordings, "Data", "s1"), data).Wait();
        }

        static T[] Column<T>(HostApp app, string query)
        {
            var file = Directory.GetFiles(Path.Combine(app.AppDir, "files", "DB"), "*-default-VO2Data.db").Single();
            using (var db = new SQLiteConnection(file))
            {
                return db.QueryScalars<T>(query).ToArray();
            }
        }

        // "answer Cancel": the location-permission prompt at start, when it shows.
        [Fact]
        public void JsonFolderMigratesToTheDatabase()
        {
            using (var app = new HostApp())
            {
                WriteJsonAppFolder(app.AppDir);
                // A user folder that holds no user file is no athlete, and so not the current one.
                Directory.CreateDirectory(Path.Combine(app.AppDir, "files", "Users", "u2", "Recordings"));

                // screens[4] follows the wait after switching to the Sessions tab.
                var screens = app.Run("wait 3", "answer Cancel", "tab Sessions", "wait 1");

                Assert.Contains("\"Old Ride\"", screens[4]);
                Assert.Contains("Jason Old", Column<string>(app, "select Name from AthleteDTO where Deleted = 0"));
                Assert.Equal(new[] { "Old Ride" }, Column<string>(app, "select Name from SessionMetaDTO"));
                // Exactly one data row must exist, and it must still hold the value 120 from the
                // fixture.
                Assert.Contains("120", Column<string>(app, "select DataBlob from SessionDataDTO").Single());
                Assert.DoesNotContain("! ", app.Errors);
            }
        }

        [Fact]
        public void BackupRestoresIntoAWipedAppFolder()
        {
            using (var app = new HostApp())
            {
                WriteJsonAppFolder(app.AppDir);
                // Index 3 is the screen after "tab Settings"; the backup button is numbered there
                // once and reused on later starts.
                var settings = app.Run("wait 3", "answer Cancel", "tab Settings")[3];
                var backupPage = "tap " + HostApp.Number(settings, "button \"App Data Backup\"");
                // "tap 1" on the backup page writes vo2-backup.zip somewhere under outbox.
                app.Run("wait 3", "answer Cancel", "tab Settings", backupPage, "tap 1", "wait 1");
                // The zip is copied outside the app folder because the whole folder is deleted
                // below.
                var zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
                File.Copy(Directory.GetFiles(Path.Combine(app.AppDir, "outbox"), "vo2-backup.zip", SearchOption.AllDirectories).Single(), zip);
                // The organization id is kept to show that the restore brings back the same
                // organization and makes no new one.
                var organization = Column<string>(app, "select Id from OrganizationDTO").Single();
                try
                {
                    Directory.Delete(app.AppDir, true);
                    // Only a config with the start pages turned off remains, so the next start
                    // goes straight to the tabs.
                    Directory.CreateDirectory(Path.Combine(app.AppDir, "files"));
                    JSONFileStorage.SerializeAsync(Path.Combine(app.AppDir, "files", "config.json"), DataTransformer.Transform(new Configuration { ShowStartupPages = false })).Wait();

                    var screens = app.Run("wait 3", "answer Cancel", "tab Settings", backupPage, "tap 2", "answer " + zip, "answer OK");

                    Assert.Contains("Data Restored", screens[6]);
                    Assert.Equal(new[] { organization }, Column<string>(app, "select Id from OrganizationDTO"));
                    Assert.Contains("Jason Old", Column<string>(app, "select Name from AthleteDTO where Deleted = 0"));
                    Assert.Equal(new[] { "Old Ride" }, Column<string>(app, "select Name from SessionMetaDTO"));
                    Assert.DoesNotContain("! ", app.Errors);
                }
                finally
                {
                    // The temporary zip is removed even when an assertion fails.
                    File.Delete(zip);
                }
            }
        }
    }
}
