/*
 * A batch of entities to sync, plus callbacks to run for each finished item and once at the end.
 * IsEmpty treats null Items like an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CYMENIA.Data.DataAccess.Sync
{
    public class SyncEntityDelta<T> where T : ISyncEntity
    {
        public delegate Task CompleteItemDelegate(T entity, SyncResult result);
        public delegate Task CompleteDelegate();

        public bool IsEmpty
        {
            get { return Items == null || Items.Any() == false; }
        }

        public IEnumerable<T> Items;
        public CompleteItemDelegate OnCompleteItem;
        public CompleteDelegate OnComplete;
    }
}
