/*
 * Exception that records an EntityAccess value in AccessType and passes no message to Exception.
 */
using System;

namespace CYMENIA.Data.DataAccess.Exceptions {
    public class EntityAccessException: Exception {
        public EntityAccess AccessType { get; }

        public EntityAccessException(EntityAccess accessType) {
            AccessType = accessType;
        }
    }
}
