/*
 * Protects the State field of the current, incomplete session during a SessionMetaDTO merge. Its
 * merged value comes from the live session rather than from either stored row. Other fields, and
 * other sessions, use the base rule that takes the right-hand value.
 */
using System.Reflection;
using CYMENIA.Data.DataAccess.Local.SQLite.DTO;
using CYMENIA.Data.DataAccess.Local.SQLite.Merge;
using CYMENIA.Data.Model;
using CYMENIA.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite
{
    class DBSessionMetaMergeEntityHandler : MergeEntityHandler<SessionMetaDTO>
    {
        public DBSessionMetaMergeEntityHandler()
        {
        }

        public override MergeResult MergeEntityValue(MergeSide prefer, PropertyInfo property, SessionMetaDTO left, object lval, SessionMetaDTO right, object rval, out object mval)
        {
            if (property.Name == "State")
            {
                string sid = left.Id;
                var session = DefaultServiceLocator.Get<SessionManager>().CurrentSession;
                if (session != null && session.Identification == sid && session.State != SessionState.Complete)
                {
                    // The live state is written as its enum name, overriding both lval and rval.
                    // The result still reports the preferred side.
                    mval = session.State.ToString();
                    return prefer == MergeSide.Left ? MergeResult.UseLeft : MergeResult.UseRight;
                }
            }

            return base.MergeEntityValue(prefer, property, left, lval, right, rval, out mval);
        }

    }
}
