using CYMENIA.Data.DataAccess.Sync;

namespace CYMENIA.Data.DataAccess.Message
{
    /// <summary>
    /// A message sent when a SyncEntity was updated during
    /// a data sync call.
    /// </summary>
    public class SyncEntityUpdateEvent
    {
        public ISyncEntity Entity;
        public SyncResult Result;
    }
}
