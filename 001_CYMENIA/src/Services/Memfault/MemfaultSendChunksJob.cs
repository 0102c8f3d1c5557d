using System.Threading.Tasks;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Local;
using CYMENIA.Data.DataAccess.Local.SQLite;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.Services.Memfault
{
    /// <summary>
    /// Start-up job that uploads the diagnostics chunks still stored in the Memfault database
    /// (kept from earlier runs) while sending is switched on.
    /// </summary>
    public class MemfaultSendChunksJob : DataMigration
    {
        public MemfaultSendChunksJob() : base("Send Diagnostics")
        {
        }

        public override async Task<bool> IsRequiredAsync()
        {
            if (ConfigurationManager.Current?.SendMemfaultData != true)
            {
                return false;
            }

            var database = DefaultServiceLocator.Get<MemfaultDBProvider>();
            await database.InitializeAsync();
            return await database.CountChunks() > 0;
        }

        public override async Task<bool> Perform(IDataMigrationProgress progress)
        {
            progress?.OnProgress(Name);
            await DefaultServiceLocator.Get<MemfaultService>().UploadAsync();
            return true;
        }

        protected override async Task OnInitializeAsync()
        {
            await NoOp.Task();
        }
    }
}
