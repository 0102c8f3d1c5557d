/*
 * Works out create, read, update and delete rights for synced entities from rows of an AccessDTO
 * table in the local SQLite database, and replaces that table from a list of access records.
 * GetAccessAsync reduces an entity to an organization id and, for athletes and sessions, an
 * athlete id, looking the owners up through service-located data providers. It then loads the
 * organization's AccessDTO rows and picks the row for the athlete, the "*" row or the "-" row. The
 * Can*Async methods all go through CheckAccessAsync to GetAccessAsync. SetAllAccessAsync compares
 * the new records with the stored rows inside one transaction, then resolves the affected entities
 * and sends update events on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Core.Message;
using CYMENIA.Data.DataAccess.Exceptions;
using CYMENIA.Data.DataAccess.Local.SQLite.DTO;
using CYMENIA.Data.DataAccess.Message;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite
{
    public class DBEntityAccessProvider : BaseInitializable, IEntityAccessProvider
    {
        private readonly DBProvider _database;

        public DBEntityAccessProvider(DBProvider database)
        {
            _database = database;
        }

        protected DBProvider GetDatabase()
        {
            return _database;
        }

        protected global::SQLite.SQLiteAsyncConnection GetDatabaseConnection()
        {
            return _database.Connection;
        }


        #region BaseInitializable members

        /// <summary>
        /// Initializing this provider initializes the shared DBProvider, so its connection exists
        /// before any access query runs.
        /// </summary>
        protected override async Task OnInitializeAsync()
        {
            await _database.InitializeAsync();
        }

        #endregion


        #region IEntityAccessProvider methods

        public async Task<bool> CanCreateAsync(ISyncEntity entity)
        {
            return await CheckAccessAsync(entity, EntityAccess.Create);
        }

        public async Task<bool> CanReadAsync(ISyncEntity entity)
        {
            return await CheckAccessAsync(entity, EntityAccess.Read);
        }

        public async Task<bool> CanUpdateAsync(ISyncEntity entity)
        {
            return await CheckAccessAsync(entity, EntityAccess.Update);
        }

        public async Task<bool> CanDeleteAsync(ISyncEntity entity)
        {
            return await CheckAccessAsync(entity, EntityAccess.Delete);
        }

        /// <summary>
        /// HasFlag is true only when every bit of access is set in the entity's rights, so a
        /// combined value such as Read plus Update needs both bits.
        /// </summary>
        public async Task<bool> CheckAccessAsync(ISyncEntity entity, EntityAccess access)
        {
            var rights = await GetAccessAsync(entity);
            return rights.HasFlag(access);
        }

        /// <summary>
        /// Checks run in order: a null entity gets None, disabled restrictions give All, and an
        /// entity without a valid primary sync handle gets All. Only after these does an owner
        /// lookup happen.
        /// </summary>
        public async Task<EntityAccess> GetAccessAsync(ISyncEntity entity)
        {
            if (entity == null)
            {
                return EntityAccess.None;
            }

            if (!_database.UseAccessRestrictions)
            {
                return EntityAccess.All;
            }

            if (!entity.SyncHandlePrimary.HasValue ||
                 entity.SyncHandlePrimary.Value.IsValid == false)
            {
                return EntityAccess.All;
            }

            // athleteIdentifier stays null for an Organization, and that later selects the "-" row
            // instead of an athlete row.
            string athleteIdentifier = null;
            string orgIdentifier;

            try
            {
                if (entity is Organization organization)
                {
                    orgIdentifier = organization.SyncHandlePrimary.Value.Id;
                }
                else if (entity is Athlete athleteEntity)
                {
                    // An unknown organization denies access, while an organization without a valid
                    // sync handle grants everything.
                    var org = await FindOrganization(athleteEntity.OrganizationIdentifier);
                    if (org == null)
                    {
                        return EntityAccess.None;
                    }
                    if (org.SyncHandlePrimary?.IsValid != true)
                    {
                        return EntityAccess.All;
                    }
                    orgIdentifier = org.SyncHandlePrimary.Value.Id;
                    // The athlete's own handle is already known to be valid from the check at the
                    // top of the method.
                    athleteIdentifier = athleteEntity.SyncHandlePrimary.Value.Id;
                }
                else if (entity is Model.SessionMeta meta)
                {
                    var org = await FindOrganization(meta.OrganizationId);
                    if (org == default)
                    {
                        return EntityAccess.None;
                    }
                    if (org.SyncHandlePrimary?.IsValid != true)
                    {
                        return EntityAccess.All;
                    }
                    orgIdentifier = org.SyncHandlePrimary.Value.Id;

                    // Session meta names its athlete through AthleteForSession.Identification,
                    // which is looked up within the organization's context.
                    var athlete = await FindAthlete(orgIdentifier, meta.AthleteForSession.Identification);
                    if (athlete == default)
                    {
                        return EntityAccess.None;
                    }
                    if (athlete.SyncHandlePrimary?.IsValid != true)
                    {
                        return EntityAccess.All;
                    }
                    athleteIdentifier = athlete.SyncHandlePrimary.Value.Id;
                }
                else if (entity is Model.SessionData data)
                {
                    var org = await FindOrganization(data.OrganizationId);
                    if (org == default)
                    {
                        return EntityAccess.None;
                    }
                    if (org.SyncHandlePrimary?.IsValid != true)
                    {
                        return EntityAccess.All;
                    }
                    orgIdentifier = org.SyncHandlePrimary.Value.Id;

                    var athlete = await FindAthlete(orgIdentifier, data.AthleteId);
                    if (athlete == default)
                    {
                        return EntityAccess.None;
                    }
                    if (athlete.SyncHandlePrimary?.IsValid != true)
                    {
                        return EntityAccess.All;
                    }
                    athleteIdentifier = athlete.SyncHandlePrimary.Value.Id;
                }
                else
                {
                    // Other entity types throw here, and because this is not an
                    // EntityAccessException the catch below lets it reach the caller.
                    throw new InvalidOperationException();
                }
            }
            catch (EntityAccessException)
            {
                // A lookup that fails with EntityAccessException denies access instead of
                // propagating.
                return EntityAccess.None;
            }

            if (String.IsNullOrEmpty(orgIdentifier))
            {
                return EntityAccess.None;
            }

            // The SQL filters only on OrganizationId, and the athlete row is chosen in memory
            // below.
            var builder = new SQLBuilder("select * from AccessDTO");
            builder.Where("OrganizationId = ?");

            var query = builder.Create();
            var access = (await GetDatabaseConnection().QueryAsync<AccessDTO>(query, orgIdentifier, athleteIdentifier)).ToList();

            if (!access.Any())
            {
                return EntityAccess.None;
            }

            // Precedence example: for athlete "a1", a row with AthleteId "a1" wins, then a "*"
            // row, otherwise None. An organization, with no athlete id, only ever matches a "-"
            // row.
            if (!String.IsNullOrEmpty(athleteIdentifier))
            {
                var dto = access.FirstOrDefault(x => x.AthleteId == athleteIdentifier);
                if (dto != default)
                {
                    // The stored int is cast directly to the EntityAccess flags.
                    return (EntityAccess) dto.Access;
                }

                dto = access.FirstOrDefault(x => x.AthleteId == "*");
                if (dto != default)
                {
                    return (EntityAccess) dto.Access;
                }
            }
            else
            {
                var dto = access.FirstOrDefault(x => x.AthleteId == "-");
                if (dto != default)
                {
                    return (EntityAccess) dto.Access;
                }
            }

            return EntityAccess.None;
        }

        /// <summary>
        /// Organizations are looked up with an empty context, which means they are not scoped to
        /// any parent.
        /// </summary>
        private async Task<Organization> FindOrganization(string organizationIdentifier)
        {
            var service = DefaultServiceLocator.Get<IOrganizationDataAccessProvider>();
            return await service.GetEntityAsync(SyncEntityContext.Empty, organizationIdentifier);
        }

        /// <summary>
        /// Athletes are looked up inside the context of their organization.
        /// </summary>
        private async Task<Athlete> FindAthlete(string organizationIdentifier, string athleteIdentifier)
        {
            var service = DefaultServiceLocator.Get<IAthleteDataAccessProvider>();
            return await service.GetEntityAsync(new SyncEntityContext(organizationIdentifier, String.Empty), athleteIdentifier);
        }

        public async Task<List<EntityAccessRecord>> GetAllAccessAsync(SyncEntityContext context)
        {
            await NoOp.Task();
            throw new NotImplementedException();
        }

        /// <summary>
        /// Does nothing when restrictions are off. Otherwise the whole table is replaced in one
        /// transaction, and each change is classified. A stored key whose access changed is MERGE.
        /// A new key is ACCEPTED. A stored key with no matching record is REJECTED. An unchanged
        /// key produces no event. Example: stored {o1-a1:3, o1-a2:1} and records {o1-a1:7, o1-a3:1}
        /// give MERGE for a1, ACCEPTED for a3 and REJECTED for a2.
        /// </summary>
        public async Task SetAllAccessAsync(List<EntityAccessRecord> records)
        {
            if (!_database.UseAccessRestrictions)
            {
                return;
            }

            var notifications = new List<SyncEntityUpdateEvent>();
            // The synchronous transaction callback only collects rows here. Entity resolution is
            // async, so it happens after the transaction.
            var pending = new List<Tuple<AccessDTO, SyncResult>>();
            
            await GetDatabaseConnection().RunInTransactionAsync((connection) =>
            {
                // If several stored rows share a key, the one read last is kept in this map.
                var current = new Dictionary<string,AccessDTO>();
                var allBuilder = new SQLBuilder("select * from AccessDTO");
                var all = connection.Query<AccessDTO>(allBuilder.Create());
                foreach (var dto in all)
                {
                    var key = GetKey(dto);
                    current[key] = dto;
                }

                connection.DeleteAll<AccessDTO>();

                foreach (var record in records)
                {
                    string orgId = record.OrganizationIdentifier;
                    string atlId = record.AthleteIdentifier;
                    // A record with no organization id is neither stored nor classified, so a
                    // stored row with that key ends up REJECTED.
                    if (string.IsNullOrEmpty(orgId))
                    {
                        continue;
                    }

                    var dto = new AccessDTO()
                    {
                        OrganizationId = orgId,
                        AthleteId = atlId ?? "",
                        Access = (byte) record.Access
                    };

                    var key = GetKey(dto);
                    if (current.ContainsKey(key))
                    {
                        if (current[key].Access != dto.Access)
                        {
                            pending.Add(Tuple.Create(dto, SyncResult.MERGE));
                        }
                        // Removing matched keys leaves in current only the rows that no record
                        // replaced.
                        current.Remove(key);
                    }
                    else
                    {
                        pending.Add(Tuple.Create(dto, SyncResult.ACCEPTED));
                    }

                    connection.Insert(dto);
                }

                // These rows were deleted above and not reinserted.
                foreach (var dto in current.Values)
                {
                    pending.Add(Tuple.Create(dto, SyncResult.REJECTED));
                }
            });

            // A row whose entity cannot be found adds no event.
            foreach (var item in pending)
            {
                await AddNotification(notifications, item.Item1, item.Item2);
            }

            if (notifications?.Count > 0)
            {
                // Delivery is not awaited, so SetAllAccessAsync can return before any message is
                // sent.
                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () => {
                    foreach (var note in notifications)
                    {
                        MessageHelper.Send(note, null);
                    }
                    await NoOp.Task();
                }, true));
            }
        }

        /// <summary>
        /// The key joins the organization and athlete ids with "-". For example, "o1" with "*"
        /// gives "o1-*" and "o1" with "" gives "o1-".
        /// </summary>
        private string GetKey(AccessDTO dto)
        {
            return $"{dto.OrganizationId}-{dto.AthleteId}";
        }

        private async Task AddNotification(List<SyncEntityUpdateEvent> list, AccessDTO dto, SyncResult result)
        {
            var entity = await FindEntity(dto);
            if (entity != null)
            {
                list.Add(new SyncEntityUpdateEvent { Entity = entity, Result = result });
            }
        }

        /// <summary>
        /// Both lookups use the primary sync handle with version ZERO built from the stored id.
        /// </summary>
        private async Task<ISyncEntity> FindEntity(AccessDTO dto)
        {
            // An empty, "*" or "-" athlete id refers to the organization itself; any other id
            // goes to the athlete lookup.
            if (String.IsNullOrEmpty(dto.AthleteId) || dto.AthleteId == "*" || dto.AthleteId == "-")
            {
                var service = DefaultServiceLocator.Get<IOrganizationDataAccessProvider>();
                return await service.GetEntityFromSyncHandleAsync(SyncEntityProviderMode.Primary, new SyncEntityHandle(dto.OrganizationId, SyncEntityVersion.ZERO));
            }
            else
            {
                var service = DefaultServiceLocator.Get<IAthleteDataAccessProvider>();
                return await service.GetEntityFromSyncHandleAsync(SyncEntityProviderMode.Primary, new SyncEntityHandle(dto.AthleteId, SyncEntityVersion.ZERO));
            }
        }

        #endregion


    }
}
