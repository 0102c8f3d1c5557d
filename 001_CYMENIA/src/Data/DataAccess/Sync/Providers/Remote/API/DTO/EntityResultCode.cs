/*
 * Per-entity outcome codes from the remote sync API; Unknown is zero.
 */
namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    public enum EntityResultCode
    {
        Unknown,
        Accept,
        Create,
        Merge,
        Delete
    }
}
