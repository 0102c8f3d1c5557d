/*
 * Exception that keeps the sync entity it concerns in Entity, along with the message passed to
 * Exception.
 */
using System;
using CYMENIA.Data.DataAccess.Sync;

namespace CYMENIA.Data.DataAccess.Exceptions {
    public class EntityStaleException: Exception {
        public EntityStaleException(BaseSyncEntity entity, string message):base(message) {
            Entity = entity;
        }

        public BaseSyncEntity Entity { get; }
    }
}
