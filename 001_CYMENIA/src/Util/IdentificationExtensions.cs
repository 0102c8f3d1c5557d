/*
 * There are three overloads: entity with entity, session with session, and session with a session
 * record. Each is false when either side is null, so two nulls never match. Otherwise it compares
 * the two Identification strings ordinally and case-sensitively, so two records whose
 * Identification are both null also count as equal.
 */
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.Model;

namespace CYMENIA.Util
{
    /// <summary>
    /// Same record, whatever its version: compares the Identification of two entities or sessions.
    /// </summary>
    public static class IdentificationExtensions
    {
        public static bool IdentificationEquals(this ISyncEntity entity, ISyncEntity other)
            => entity != null && other != null && string.Equals(entity.Identification, other.Identification);

        public static bool IdentificationEquals(this Session session, Session other)
            => session != null && other != null && string.Equals(session.Identification, other.Identification);

        public static bool IdentificationEquals(this Session session, SessionRecord other)
            => session != null && other != null && string.Equals(session.Identification, other.Identification);
    }
}
