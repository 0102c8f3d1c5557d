/*
 * Remote sync endpoint paths, one per entity kind; each begins with a slash and is joined to a
 * base address.
 */
namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote
{
    public static class RemoteProviderContants {

        public const string ORGANIZATION_SYNC_ENDPOINT = "/sync";
        public const string ATHLETE_SYNC_ENDPOINT = "/athletes/sync";
        public const string SESSION_SYNC_ENDPOINT = "/athleteSessions/sync";
        public const string SESSION_DATA_SYNC_ENDPOINT = "/measurement/sync";

    }
}
