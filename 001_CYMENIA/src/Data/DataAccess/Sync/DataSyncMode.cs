/*
 * On/off switch for data sync; Enabled is the zero default.
 */
namespace CYMENIA.Data.DataAccess.Sync
{
    public enum DataSyncMode
    {
        Enabled,
        Disabled
    }
}
