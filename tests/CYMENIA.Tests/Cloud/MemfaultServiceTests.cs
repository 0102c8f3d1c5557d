/*
 * Checks that MemfaultService keeps parsed chunks in its local database, and that UploadAsync
 * sends them to the CloudServer stub per device and then empties that database. The service
 * reaches the stub through CYMENIA_MEMFAULT_URL. DefaultServiceLocator gets a temp-folder file
 * system and a fresh MemfaultDBProvider. SendMemfaultData is turned off so nothing uploads before
 * UploadAsync. The finally block puts back the variable and the setting and removes the temp
 * folder.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Local.SQLite;
using CYMENIA.Services.Memfault;
using CYMENIA.Util;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYMENIA.Tests.Cloud
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, which keeps the process-wide
    /// environment variable and locator registrations from clashing.
    /// </summary>
    [Collection("Cloud")]
    public class MemfaultServiceTests
    {
        private class TempFileSystem : IFileSystemService
        {
            /// <summary>
            /// The Guid in the name gives each instance a folder of its own.
            /// </summary>
            public string ApplicationDataFolder { get; } = Path.Combine(Path.GetTempPath(), "cymenia-memfault-" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public async Task StoredChunksAreUploadedPerDeviceAndThenRemoved()
        {
            var before = Environment.GetEnvironmentVariable("CYMENIA_MEMFAULT_URL");
            // another test may have loaded a configuration that uploads on each stored chunk
            var config = CYMENIA.Data.ConfigurationManager.Current;
            // The old value is kept so the finally block can put back whatever an earlier test had
            // set.
            var sendBefore = config?.SendMemfaultData ?? false;
            if (config != null) config.SendMemfaultData = false;
            var files = new TempFileSystem();
            using (var server = new CloudServerProcess())
            {
                try
                {
                    Environment.SetEnvironmentVariable("CYMENIA_MEMFAULT_URL", server.Url);
                    DefaultServiceLocator.Register<IFileSystemService>(() => files);
                    DefaultServiceLocator.Register<MemfaultDBProvider>(() => new MemfaultDBProvider());
                    var service = new MemfaultService();
                    // Each handler appends a word, so "start stop" proves exactly one start and
                    // one stop event, in that order.
                    var indicator = "";
                    service.MemfaultUploadIndicatorStart += () => indicator += "start ";
                    service.MemfaultUploadIndicatorStop += () => indicator += "stop";

                    // TryParse rejects both empty data and a null device name.
                    Assert.False(service.TryParse(new byte[0], "VM-1", 0, out _));
                    Assert.False(service.TryParse(new byte[] { 1 }, null, 0, out _));

                    var chunks = new[] { new byte[] { 0x08, 0x02, 0xA7 }, new byte[] { 0x09, 0x10, 0x11, 0x12 } };
                    for (var i = 0; i < chunks.Length; i++)
                    {
                        Assert.True(service.TryParse(chunks[i], "VM-1", i, out MemfaultPacket packet));
                        // The packet number passed to TryParse comes back on the packet.
                        Assert.Equal(i, packet.PacketNumber);
                        Assert.True(await service.AddAsync(packet));
                    }
                    Assert.True(service.TryParse(new byte[] { 0x42 }, "VM-2", 7, out MemfaultPacket other));
                    Assert.True(await service.AddAsync(other));

                    var database = DefaultServiceLocator.Get<MemfaultDBProvider>();
                    // Two chunks for VM-1 plus one for VM-2.
                    Assert.Equal(3, await database.CountChunks());

                    await service.UploadAsync();

                    Assert.Equal("start stop", indicator);
                    Assert.Equal(0, await database.CountChunks());
                    using (var client = new HttpClient())
                    {
                        // The stub returns the chunks it received for one device as JSON, in
                        // upload order, with base64 Data.
                        var stored = JArray.Parse(await client.GetStringAsync(server.Url + "/api/v0/chunks/VM-1"));
                        Assert.Equal(2, stored.Count);
                        Assert.Equal(Convert.ToBase64String(chunks[0]), (string)stored[0]["Data"]);
                        Assert.Equal(Convert.ToBase64String(chunks[1]), (string)stored[1]["Data"]);
                        // Uploads carry the production project key.
                        Assert.Equal(Memfault.PRODUCTION_PROJECT_KEY, (string)stored[0]["ProjectKey"]);
                        var second = JArray.Parse(await client.GetStringAsync(server.Url + "/api/v0/chunks/VM-2"));
                        Assert.Single(second);
                    }
                    database.Dispose();
                }
                finally
                {
                    Environment.SetEnvironmentVariable("CYMENIA_MEMFAULT_URL", before);
                    if (config != null) config.SendMemfaultData = sendBefore;
                    if (Directory.Exists(files.ApplicationDataFolder))
                    {
                        Directory.Delete(files.ApplicationDataFolder, true);
                    }
                }
            }
        }
    }
}
