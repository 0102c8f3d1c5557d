/*
 * Migration modes; None, being zero, is what an unset field holds.
 */
namespace CYMENIA.UI.Pages.MigrateDataPage
{
    public enum MigrateDataMode
    {
        None,
        ForceLegacyJsonMigration,
        LocalDataMigration,
        ProcessMemfaultChunks
    }
}
