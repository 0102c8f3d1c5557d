using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Local.SQLite;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.Services.Memfault
{
    /// <summary>
    /// Takes the analyzer's diagnostics chunks, keeps them in the Memfault database, and, while
    /// sending is switched on, uploads them to Memfault, one batch per device, deleting each batch
    /// once it is accepted.
    /// </summary>
    public class MemfaultService
    {
        private readonly Common.Diagnostics.Memfault _memfault;
        private readonly SemaphoreSlim _upload = new SemaphoreSlim(1, 1);

        public MemfaultService()
        {
            _memfault = new Common.Diagnostics.Memfault(
                DeploymentEnvironmentProvider.Current == DeploymentEnvironment.Production
                    ? Common.Diagnostics.Memfault.PRODUCTION_PROJECT_KEY
                    : Common.Diagnostics.Memfault.DEV_PROJECT_KEY);
        }

        /// <summary>
        /// Raised when an upload begins and when it ends, successful or not.
        /// </summary>
        public event Action MemfaultUploadIndicatorStart;
        public event Action MemfaultUploadIndicatorStop;

        /// <summary>
        /// The characteristic's value is one raw chunk; it is kept as base64 text under the device's
        /// serial number and the packet count the device was last told. Empty data or an unknown
        /// serial number gives false.
        /// </summary>
        public bool TryParse(byte[] bytes, string serialNumber, int tracePacketCount, out MemfaultPacket packet)
        {
            packet = null;
            if (bytes == null || bytes.Length == 0 || string.IsNullOrEmpty(serialNumber))
            {
                return false;
            }

            packet = new MemfaultPacket
            {
                RawChunk = Convert.ToBase64String(bytes),
                PacketNumber = tracePacketCount,
                SerialNumber = serialNumber
            };
            return true;
        }

        /// <summary>
        /// True once the chunk is stored, so the device may be told it arrived; the upload runs on
        /// its own afterwards.
        /// </summary>
        public async Task<bool> AddAsync(MemfaultPacket packet)
        {
            var database = DefaultServiceLocator.Get<MemfaultDBProvider>();
            await database.InitializeAsync();

            var saved = await database.SaveChunk(packet);
            if (saved && ConfigurationManager.Current?.SendMemfaultData == true)
            {
                ThreadHelper.Forget(UploadAsync());
            }
            return saved;
        }

        /// <summary>
        /// Sends the stored chunks until none are left or no batch gets through. A call made while
        /// an upload runs returns at once; the running one picks up the new chunks.
        /// </summary>
        public async Task UploadAsync()
        {
            if (!await _upload.WaitAsync(0))
            {
                return;
            }

            MemfaultUploadIndicatorStart?.Invoke();
            try
            {
                var database = DefaultServiceLocator.Get<MemfaultDBProvider>();
                await database.InitializeAsync();

                while (true)
                {
                    var chunks = await database.GetChunks();
                    var sent = 0;
                    foreach (var batch in chunks.GroupBy(x => x.SerialNumber))
                    {
                        var packets = batch.OrderBy(x => x.PacketNumber).ToList();
                        if (await _memfault.BatchPostChunks(packets))
                        {
                            await database.DeleteChunks(packets);
                            sent++;
                        }
                    }

                    if (sent == 0)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Memfault upload failed: " + e.Message, e);
            }
            finally
            {
                _upload.Release();
                MemfaultUploadIndicatorStop?.Invoke();
            }
        }
    }
}
