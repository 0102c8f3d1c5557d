/*
 * Whether a measurement update replaces or appends; Replace, 0, is the default.
 */
namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    public enum MeasurementUpdateType
    {
        Replace = 0,
        Append = 1,
    }
}
