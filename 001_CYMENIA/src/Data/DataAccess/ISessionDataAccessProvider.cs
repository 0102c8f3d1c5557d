/*
 * Per-athlete session store: it lists records, counts them, loads one through a SessionManager,
 * saves either the whole session or only its metadata, deletes, and undoes a delete for an
 * athlete.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using CYMENIA.Data.Model;

namespace CYMENIA.Data.DataAccess
{
    public interface ISessionDataAccessProvider
    {
        Task<IEnumerable<SessionRecord>> LoadAllAsync(Athlete user);

        Task<int> GetSessionCount(Athlete user);

        Task<Session> LoadAsync(SessionManager sessionManager, Athlete user, string sessionIdentification);

        Task<bool> SaveAsync(Session session, bool metaOnly = false);

        Task DeleteAsync(Session session);

        Task<bool> UndoDeleteAsync(Athlete user);
    }
}
