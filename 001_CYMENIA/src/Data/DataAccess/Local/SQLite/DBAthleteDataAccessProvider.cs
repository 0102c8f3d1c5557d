/*
 * Stores athletes in the SQLite database as a secondary sync provider, and maps between the
 * Athlete model and its database DTO through DataTransformer. The organization-level calls build a
 * SyncEntityContext from the identifiers and defer to the DBSyncEntityProvider base. The version
 * query and the modified-entity query replace the athlete identifier in the context with an empty
 * string, so they cover the whole organization. CreateNew supplies the blank athlete record for a
 * given identifier.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYMENIA.Data.DataAccess.Local.SQLite.Transform;
using CYMENIA.Common.Data;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Data.DataAccess.Local.SQLite
{
    internal class DBAthleteDataAccessProvider : DBSyncEntityProvider<Athlete, Local.SQLite.DTO.AthleteDTO, Local.SQLite.DTO.CacheAthleteDTO>, IAthleteDataAccessProvider
    {
        /// <summary>
        /// The access provider and organization store come from the app's registrations; access
        /// itself is checked by the managers, so this store keeps no reference to them.
        /// </summary>
        public DBAthleteDataAccessProvider(DBProvider database, ISyncEntityNotifier notifier,
            IOrganizationDataAccessProvider organizations, IEntityAccessProvider entityAccess)
            : base("DBAthleteDataAccessProvider", "AthleteDTO", SyncEntityProviderMode.Secondary, database, notifier)
        {
        }

        public async Task<List<Athlete>> LoadAllAsync(string organizationIdentifier, bool includeDeleted = true)
        {
            // An empty athlete identifier in the context selects the whole organization.
            return await LoadAllAsync(new SyncEntityContext(organizationIdentifier, string.Empty), includeDeleted);
        }

        public async Task<Athlete> LoadAsync(string organizationIdentifier, string athleteIdentifier)
        {
            // The athlete identifier goes both into the context and in as the entity id.
            return await LoadAsync(new SyncEntityContext(organizationIdentifier, athleteIdentifier), athleteIdentifier);
        }

        /// <summary>
        /// Whatever athlete the caller put in the context, only its organization is kept for the
        /// version lookup.
        /// </summary>
        public override async Task<SyncEntityVersion> GetLatestVersionAsync(SyncEntityContext context, SyncEntityProviderMode mode)
        {
            // override to not include the athlete id in the context for all athletes
            return await base.GetLatestVersionAsync(new SyncEntityContext(context.OrganizationIdentifier, string.Empty), mode);
        }

        /// <summary>
        /// The incoming context is rebuilt rather than changed, so the caller's context keeps its
        /// athlete identifier.
        /// </summary>
        public override async Task<SyncEntityDelta<Athlete>> GetModifiedEntitiesAsync(SyncEntityContext context)
        {
            // override to not include the athlete id in the context for all athletes
            var updatedContext = new SyncEntityContext(context.OrganizationIdentifier, string.Empty);
            return await base.GetModifiedEntitiesAsync(updatedContext);
        }

        /// <summary>
        /// The entityId becomes the identification and the context supplies the organization. The
        /// other fields are placeholders: not deleted, version ZERO, empty name and notes, a
        /// DateTime.MinValue birth date, zero height in centimetres, zero weight in kilograms, and
        /// sex Male.
        /// </summary>
        protected override Athlete CreateNew(SyncEntityContext context, string entityId)
        {
            return new Athlete(
                isDeleted: false,
                organizationIdentifier: context.OrganizationIdentifier,
                identification: entityId,
                version: SyncEntityVersion.ZERO,
                name: string.Empty,
                birthDate: DateTime.MinValue,
                height: 0,
                heightUnit: HeightUnit.Centimeter,
                weight: 0.0f,
                weightUnit: WeightUnit.Kilogram,
                sex: AthleteSex.Male,
                notes: string.Empty);
        }

        /// <summary>
        /// Both Transform overloads delegate to DataTransformer, one for each direction between the
        /// model and the database DTO.
        /// </summary>
        protected override Athlete Transform(Local.SQLite.DTO.AthleteDTO value)
        {
            return DataTransformer.Transform(value);
        }

        protected override Local.SQLite.DTO.AthleteDTO Transform(Athlete value)
        {
            return DataTransformer.Transform(value);
        }
    }
}
