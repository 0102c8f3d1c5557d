/*
 * Organization record for the remote API with its numeric id, name, image and report-image flag,
 * plus a sync collection that adds a batch VersionTimeStamp.
 */
namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    internal class OrganizationDTO : EntityDTO
    {
        public long OrganizationId { get; set; }

        public string Name { get; set; }

        public string PrimaryImage { get; set; }

        public bool ReplaceReportImage { get; set; }
    }

    internal class SyncOrganizationDTO : EntityCollectionDTO<OrganizationDTO>
    {
        public long VersionTimeStamp { get; set; }
    }
}
