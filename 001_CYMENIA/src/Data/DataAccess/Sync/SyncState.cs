/*
 * Caches one entity version per entity type; GetAllAccessAsync clears it and refills it from the
 * cloud's sync state.
 */
using System;
using System.Collections.Generic;

namespace CYMENIA.Data.DataAccess.Sync
{
    public class SyncState
    {
        private Dictionary<Type, SyncEntityVersion> _versionMap = new Dictionary<Type, SyncEntityVersion>();

        public SyncEntityVersion GetCachedVersion<T>() where T : ISyncEntity
        {
            var result = SyncEntityVersion.INVALID;
            _versionMap.TryGetValue(typeof(T), out result);
            return result;
        }

        /// <summary>
        /// Unlike the getter, this has no ISyncEntity constraint, so any type can be stored, but
        /// only ISyncEntity types can be read back.
        /// </summary>
        public void SetCachedVersion<T>(SyncEntityVersion version)
        {
            _versionMap[typeof(T)] = version;
        }

        public void ClearCachedVersion()
        {
            _versionMap.Clear();
        }
    }
}
