/*
 * Base for entities that take part in sync. It carries the local Identification and Version, a
 * deleted flag, a modified flag and the names of fields changed since the last sync. On
 * construction it subscribes to SyncEntityUpdateEvent messages and re-raises as its own
 * SyncEntityUpdate event only those whose entity has the same Identification. The secondary handle
 * is derived from Identification and Version, while the primary handle is assigned from outside,
 * for example by the remote providers after a server reply.
 */
using CYMENIA.BaseTypes;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.Core.Message;
using System;
using CYMENIA.Data.DataAccess.Message;

namespace CYMENIA.Data.DataAccess.Sync
{
    public abstract class BaseSyncEntity : BaseDisposable, ISyncEntity, IEquatable<BaseSyncEntity>
    {
        public event SyncEntityUpdateHandler SyncEntityUpdate;

        public BaseSyncEntity(string identification, SyncEntityVersion version)
        {
            Identification = identification;
            Version = version;

            Deleted = false;
            SyncHandlePrimary = null;
            ModifiedSinceLastSyncFields = new FieldNames();

            MessageHelper.Subscribe<SyncEntityUpdateEvent>(this, (sender, message) =>
            {
                OnSyncEntityUpdate(message);
            });
        }

        public string Identification { get; private set; }

        public SyncEntityVersion Version { get; protected set; }

        public bool Deleted { get; private set; }

        public bool IsModified { get; private set; }

        /// <summary>
        /// Null when Identification is null or empty; otherwise a new handle is built on each read,
        /// so a later change to Version shows up.
        /// </summary>
        public SyncEntityHandle? SyncHandleSecondary
        {
            get
            {
                if (string.IsNullOrEmpty(Identification))
                {
                    return null;
                }
                return new SyncEntityHandle(Identification, Version);
            }
        }

        public SyncEntityHandle? SyncHandlePrimary { get; set; }

        public void MarkDeleted()
        {
            // Deleting also sets IsModified, and ClearDeleted does not reset it.
            Deleted = true;
            IsModified = true;
        }

        public void ClearDeleted()
        {
            Deleted = false;
        }

        /// <summary>
        /// Sets the flag and records the field name in ModifiedSinceLastSyncFields.
        /// </summary>
        public void MarkModified(string fieldName)
        {
            IsModified = true;
            // A value like "Name,Birthday" records two fields, because FieldNames.Add splits on
            // commas and drops empty parts.
            ModifiedSinceLastSyncFields.Add(fieldName);
        }

        public void ClearModified()
        {
            // Only the flag is reset; the names in ModifiedSinceLastSyncFields stay until that
            // collection is cleared.
            IsModified = false;
        }

        public FieldNames ModifiedSinceLastSyncFields { get; }

        private void OnSyncEntityUpdate(SyncEntityUpdateEvent args)
        {
            if (string.Equals(Identification, args.Entity.Identification))
            {
                SyncEntityUpdate?.Invoke(this, args); 
            }
        }

        #region Equatable

        public bool Equals(BaseSyncEntity other)
        {
            if (other == null)
            {
                return false;
            }

            // The exact runtime types must match, so instances of two different subclasses never
            // compare equal, even with the same Identification.
            if (other.GetType() != this.GetType())
            {
                return false;
            }

            return string.Equals(Identification, other.Identification) &&
                   Deleted == other.Deleted &&
                   IsModified == other.IsModified &&
                   object.Equals(Version, other.Version) &&
                   object.Equals(ModifiedSinceLastSyncFields, other.ModifiedSinceLastSyncFields);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return Equals(obj as BaseSyncEntity);
        }

        public override int GetHashCode()
        {
            // Uses only Identification and Version, both of which Equals also requires to match,
            // so equal entities get equal hash codes.
            return HashCode.Combine(Identification, Version);
        }

        #endregion
    }
}
