/*
 * Error codes the remote sync API reports per entity; Unknown is the zero default.
 */
namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    public enum EntityErrorCode
    {
        Unknown,
        NotFound,
        InternalError,
        InvalidOrganizationId,
        InvalidAthleteId,
        Conflict,
        Forbidden
    }
}
