/*
 * Athlete records for the remote API: one DTO per athlete with numeric organization and athlete
 * ids, a plain collection, and a sync collection that also carries a VersionTimeStamp for the
 * whole batch.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    internal class AthleteDTO : EntityDTO
    {
        public long OrganizationId { get; set; }

        public long AthleteId { get; set; }

        public string Name { get; set; }

        public AthleteSex Sex { get; set; }

        public DateTime BirthDate { get; set; }

        public float Weight { get; set; }

        public WeightUnit WeightUnit { get; set; }

        public float Height { get; set; }

        public HeightUnit HeightUnit { get; set; }

        public string Notes { get; set; }
    }

    internal class AthleteCollectionDTO : EntityCollectionDTO<AthleteDTO>
    {
    }

    internal class SyncAthleteDTO : EntityCollectionDTO<AthleteDTO>
    {
        public long VersionTimeStamp { get; set; }
    }
}
