/*
 * Which side of a sync pair; Secondary is the zero default.
 */
namespace CYMENIA.Data.DataAccess.Sync
{
    public enum SyncEntityProviderMode
    {
        Secondary,
        Primary
    }
}
