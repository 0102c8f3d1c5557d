/*
 * Pairs a remote id with a version. IsValid looks only at the id, so a handle with an id and
 * version -1 is still valid. ToString shows a null id as "-", for example "ID:- VTS:-1".
 */
using System;

namespace CYMENIA.Data.DataAccess.Sync
{
    public struct SyncEntityHandle
    { 
    
        public SyncEntityHandle(string id, SyncEntityVersion version)
        { 
            this.Id = id;
            this.Version = version;
        }

        public string Id { get; }

        public SyncEntityVersion Version { get; }

        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(Id); }
        }

        public override string ToString()
        {
            return $"ID:{Id ?? "-"} VTS:{Version.ToString()}";
        }

        public static SyncEntityHandle From(string id, long version)
        { 
            return new SyncEntityHandle(id, new SyncEntityVersion(version));
        }
    }
}
