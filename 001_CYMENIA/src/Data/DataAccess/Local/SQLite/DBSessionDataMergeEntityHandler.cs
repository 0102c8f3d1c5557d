/*
 * Changes per-field merging of SessionDataDTO rows so that the session that is current and not yet
 * complete keeps the side the caller prefers. In every other case the base rule applies, and that
 * rule takes the right-hand value.
 */
using System.Reflection;
using CYMENIA.Data.DataAccess.Local.SQLite.DTO;
using CYMENIA.Data.DataAccess.Local.SQLite.Merge;
using CYMENIA.Data.Model;
using CYMENIA.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite
{
    class DBSessionDataMergeEntityHandler : MergeEntityHandler<SessionDataDTO>
    {
        public DBSessionDataMergeEntityHandler()
        {
        }

        /// <summary>
        /// The match uses left.Id against the current session's Identification. If prefer is
        /// neither Left nor Right, the base rule applies even for the live session.
        /// </summary>
        public override MergeResult MergeEntityValue(MergeSide prefer, PropertyInfo property, SessionDataDTO left, object lval, SessionDataDTO right, object rval, out object mval)
        {
            string sid = left.Id;
            var session = DefaultServiceLocator.Get<SessionManager>().CurrentSession;
            if (session != null && session.Identification == sid && session.State != SessionState.Complete)
            {
                if (prefer == MergeSide.Left)
                {
                    mval = lval;
                    return MergeResult.UseLeft;
                }
                else if (prefer == MergeSide.Right)
                {
                    mval = rval;
                    return MergeResult.UseRight;
                }
            }

            return base.MergeEntityValue(prefer, property, left, lval, right, rval, out mval);
        }
    }
}
