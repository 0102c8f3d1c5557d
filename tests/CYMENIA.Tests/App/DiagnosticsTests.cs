/*
 * Checks that diagnostic chunks from a simulated analyzer are kept in a local SQLite database
 * while the chunk server cannot be reached, and are uploaded once it can. Each `HostApp.Run` is a
 * separate app start over the same app folder, so the database survives from one run to the next.
 * Environment variables set before each run choose the simulated devices and the chunk server
 * address. `Chunks` counts the rows left in that database after each run.
 */
using System;
using System.IO;
using System.Net.Http;
using CYMENIA.Tests.Cloud;
using Newtonsoft.Json.Linq;
using SQLite;
using Xunit;

namespace CYMENIA.Tests.App
{
    public class DiagnosticsTests
    {
        [Fact]
        public void AnalyzerChunksAreKeptWhileTheChunkServerIsDownAndPostedOnceItAnswers()
        {
            using (var app = new HostApp())
            {
                app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                // The first run, with no devices, only goes through setup so that later runs start
                // on the main tabs.
                app.Run(StartTests.SetupSteps);

                // Nothing listens on port 1: the analyzer's two chunks (reboot, metrics) stay stored.
                app.Environment["CYMENIA_SIM_DEVICES"] = "analyzer";
                app.Environment["CYMENIA_MEMFAULT_URL"] = "http://127.0.0.1:1";
                // The connect control is numbered two after the analyzer's label on the last
                // screen of a device scan.
                var connect = HostApp.Number(app.Run("tab Devices", "wait 4")[^1], "label \"PeldeTix VO2") + 2;
                app.Run("tab Devices", "wait 4", $"tap {connect}", "wait 8");
                var database = Path.Combine(app.AppDir, "files", "DB", "memfault-VO2Data.db");
                Assert.Equal(2, Chunks(database));

                using (var server = new CloudServerProcess())
                using (var client = new HttpClient())
                {
                    // Next start, no analyzer around: the start-up job sends the stored chunks.
                    app.Environment["CYMENIA_SIM_DEVICES"] = "none";
                    app.Environment["CYMENIA_MEMFAULT_URL"] = server.Url;
                    app.Run("wait 3");
                    Assert.Equal(0, Chunks(database));
                    // The local server reports what it received for the analyzer; both stored
                    // chunks must appear there, not just vanish from the database.
                    var posted = JArray.Parse(client.GetStringAsync(server.Url + "/v0/chunks/VM005C30").Result);
                    Assert.Equal(2, posted.Count);
                    // Each chunk's `Data` is base64; its first two decoded bytes must read "MF" in
                    // ASCII.
                    Assert.All(posted, c => Assert.Equal("MF", System.Text.Encoding.ASCII.GetString(Convert.FromBase64String((string)c["Data"]), 0, 2)));

                    // The analyzer reconnects (preferred): its new chunks go straight through.
                    app.Environment["CYMENIA_SIM_DEVICES"] = "analyzer";
                    app.Run("wait 14");
                    Assert.Equal(0, Chunks(database));
                    // Two stored and two live chunks give four on the server, while the local
                    // table stays empty.
                    Assert.Equal(4, JArray.Parse(client.GetStringAsync(server.Url + "/v0/chunks/VM005C30").Result).Count);
                }
            }
        }

        private static int Chunks(string database)
        {
            using (var connection = new SQLiteConnection(database))
            {
                // A new connection per call reads what the finished app process left on disk.
                return connection.ExecuteScalar<int>("select count(*) from MemfaultPacket");
            }
        }
    }
}
