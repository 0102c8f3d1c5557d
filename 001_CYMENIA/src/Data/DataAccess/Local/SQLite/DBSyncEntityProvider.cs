/*
 * Stores sync entities as DTO rows in a SQLite table and tracks, for each row, a version number
 * and a list of modified fields so that local edits and incoming sync deltas can be reconciled.
 * Local writes go through SaveAsync, which diffs the new data against the stored row, adds the
 * changed fields to ModifiedFields and raises the version to at least the pending value.
 * GetModifiedEntitiesAsync then selects every row whose version is not the synced value and
 * returns a delta whose callbacks write each item's outcome back. UpdateEntitiesAsync applies
 * incoming items: it overwrites rows at the synced version and merges rows with pending edits
 * against a copy of the last received record, kept in a second table named "Cache" plus the table
 * name. Mode selects whether lookups and versions use the Id/VTS columns or the
 * PrimaryId/PrimaryVTS columns.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data.DataAccess.Local.SQLite.DTO;
using CYMENIA.Data.DataAccess.Sync;

namespace CYMENIA.Data.DataAccess.Local.SQLite
{
    /// <summary>
    /// DTO is the row type of the main table; CACHDTO derives from DTO and is the row type read
    /// from the cache table.
    /// </summary>
    abstract class DBSyncEntityProvider<T, DTO, CACHDTO> : BaseInitializable, ISyncEntityProvider<T>, ISyncEntityRepository<T>
        where T : BaseSyncEntity
        where DTO : EntityDTO, new()
        where CACHDTO : DTO, new()
    {
        private readonly DBProvider _database;
        private readonly ISyncEntityNotifier _notifier;

        /// <summary>
        /// Version 1 marks a row that matches the last sync; 2 is the lowest version for a row with
        /// unsynced local changes. UpdateEntitiesAsync treats versions above 1 as pending and
        /// versions below 1 as rejected.
        /// </summary>
        protected readonly SyncEntityVersion SYNCED = new SyncEntityVersion(1L);
        protected readonly SyncEntityVersion SYNCED_PENDING = new SyncEntityVersion(2L);

        #region Constructor

        public DBSyncEntityProvider(string name, string tableName, SyncEntityProviderMode mode, DBProvider database, ISyncEntityNotifier notifier)
        {
            this.Name = name;
            this.TableName = tableName;
            // For example, a table name of "Items" gives a cache table name of "CacheItems".
            this.CachedTableName = "Cache" + this.TableName;

            this.Mode = mode;
            _database = database;
            _notifier = notifier;
        }

        #endregion

        #region Abstract Methods
        protected abstract T Transform(DTO value);
        protected abstract DTO Transform(T value);
        protected abstract T CreateNew(SyncEntityContext context, string entityId);


		#endregion

		#region Overridden Base Methods
		/// <summary>
		/// Initializes the shared DBProvider, whose Connection every query in this class uses.
		/// </summary>
		protected override async Task OnInitializeAsync()
        {
            await _database.InitializeAsync();
        }

        #endregion

        #region ISyncEntityProvider Implementation

        public string Name { get; }

        public SyncEntityProviderMode Mode { get; }

        protected string TableName { get; }

        protected string CachedTableName { get; }

        protected DBProvider GetDatabase() { return _database; }

        public virtual async Task<List<T>> LoadAllAsync(SyncEntityContext context, bool includeDeleted = true)
        {
            SQLBuilder builder = new SQLBuilder("select * from " + TableName);
            this.BuildContextClause(builder, context);
            // When includeDeleted is true an empty clause is passed, and SQLBuilder.Create drops
            // it, so no deletion filter is applied.
            builder.Where(!includeDeleted ? "Deleted = 0" : string.Empty);

            var entities = await _database.Connection.QueryAsync<DTO>(builder.Create());
            return entities.Select(v => Transform(v)).ToList(); ;
        }

        public async Task<T> LoadAsync(SyncEntityContext context, string entityIdentifier)
        {
            return await this.FindOrCreateAsync(context, entityIdentifier, true);
        }

        public async Task SaveAsync(T entity)
        {
            // Sanitizing the entity first makes the diff below compare the same normalized values
            // that InsertAsync will store.
            DBDataSanitize.Sanitize(entity);

            DTO data = this.Transform(entity);
            FieldNames modifiedFields = new FieldNames();

            // The lookup is by Identification first and by this mode's sync handle second, so the
            // row found can have a different Id, which is what the check below rejects.
            DTO current = await FindAsync(entity);
            if (current != null)
            {
                // These are the fields whose values differ between the stored row and the new
                // data.
                HashSet<string> updatedModified = CalculateChangedFields(current, data);
                if (current.Id != entity.Identification)
                {
                    throw new InvalidOperationException();
                }
                else if (current.VTS != entity.Version.vts)
                {
                    FieldNames.From(current.ModifiedFields).ContainsAny(updatedModified);
                }

                // Fields still pending from earlier saves are kept and the new changes are added,
                // so edits made across several saves before a sync all stay marked.
                modifiedFields.Add(current.ModifiedFields);
                modifiedFields.Add(updatedModified);
            }
            else
            {
				// New items need to be considered modified all fields
                modifiedFields.Add(GetAllDTOFields());
            }

            data.ModifiedFields = modifiedFields.ToString();

            // The version goes up from the stored row's version: VTS 1 becomes max(2, 2) = 2, VTS
            // 5 becomes 6, and a new row gets 2. Passing useExistingValues keeps the stored
            // PrimaryId and PrimaryVTS.
            await InsertAsync(data, this.IncrementVersion(current), true, true);
        }

        /// <summary>
        /// Returns a version at least 2, so a row changed locally is always picked up by
        /// GetModifiedEntitiesAsync.
        /// </summary>
        private SyncEntityVersion IncrementVersion(DTO dto)
        {
            if (dto != null)
            {
                SyncEntityVersion minVersion = SYNCED_PENDING;
                return new SyncEntityVersion(Math.Max(minVersion.vts, dto.VTS + 1));
            }

            return SYNCED_PENDING;
        }

        public async Task DeleteAsync(T entity)
        {
            // Deletion is a flag saved like any other edit; the version bump puts the row into the
            // next sync, and LoadAllAsync hides it when includeDeleted is false.
            entity.MarkDeleted();
            await SaveAsync(entity);
        }

        public async Task<T> GetEntityAsync(SyncEntityContext context, string identifier)
        {
            return await this.FindOrCreateAsync(context, identifier, false);
        }

        /// <summary>
        /// Returns the highest version in the column for the given mode within the context filters.
        /// Any exception is logged and yields SyncEntityVersion.ZERO.
        /// </summary>
        public virtual async Task<SyncEntityVersion> GetLatestVersionAsync(SyncEntityContext context, SyncEntityProviderMode mode)
        {
            try
            {
                string vtsFieldName = GetVTSColumnName(mode);
                SQLBuilder builder = new SQLBuilder("select MAX(" + vtsFieldName + ") from " + TableName);
                this.BuildContextClause(builder, context);

                long val = await this.GetDatabase().Connection.ExecuteScalarAsync<long>(builder.Create());

                return new SyncEntityVersion(val);
            }
            catch (Exception e)
            {
                Log.Error("error GetLatestVersionAsync", e);
                return SyncEntityVersion.ZERO;
            }
        }

        public virtual async Task<SyncEntityDelta<T>> GetModifiedEntitiesAsync(SyncEntityContext context)
        {
            SQLBuilder builder = new SQLBuilder("select * from " + TableName);
            this.BuildContextClause(builder, context);
            // The version column is chosen by this provider's own Mode. Rows at version 1 are
            // excluded, so pending rows (2 and above) are returned.
            builder.Where(string.Format("{0} != '{1}'", this.GetVTSColumnName(this.Mode), SYNCED.vts));
            builder.Where(this.GetAdditionalFilter());
            
            var entities = await this.GetDatabase().Connection.QueryAsync<DTO>(builder.Create());
            // The delta carries callbacks, so the consumer can report each item's result back to
            // OnSyncCompleteItemAsync, which records it in the table.
            return new SyncEntityDelta<T>
            {
                Items = entities.Select(v => Transform(v)).ToList(),
                OnCompleteItem = OnSyncCompleteItemAsync,
                OnComplete = OnSyncCompleteAsync
            };
        }

        /// <summary>
        /// The empty string adds no condition, because SQLBuilder skips blank clauses.
        /// </summary>
        protected virtual string GetAdditionalFilter()
        {
            return string.Empty;
        }

        #endregion

        #region Entity Management Methods
        /// <summary>
        /// Returns null for an empty identifier. An existing row is returned as it is stored.
        /// Otherwise, when orCreate is set, a new entity is stored as pending with every field
        /// marked modified.
        /// </summary>
        public async Task<T> FindOrCreateAsync(SyncEntityContext context, string entityIdentifier, bool orCreate = true)
        {
            if (string.IsNullOrEmpty(entityIdentifier))
            {
                return null;
            }

            DTO data = await FindByIdentificationAsync(entityIdentifier);

            if (data != null)
            {
                return this.Transform(data);
            }
            else if (orCreate)
            {
                T entity = this.CreateNew(context, entityIdentifier);

                DTO dto = this.Transform(entity);
                dto.ModifiedFields = FieldNames.From(GetAllDTOFields()).ToString();
                await InsertAsync(dto, SYNCED_PENDING, false, true);

                // The row is read back so that the returned entity carries the Id and VTS that
                // InsertAsync assigned.
                DTO updatedDTO = await FindByIdentificationAsync(entityIdentifier);
                return Transform(updatedDTO);
            }

            return null;
        }

        public async Task UpdateEntitiesAsync(SyncEntityContext context, SyncEntityDelta<T> delta)
        {
            try
            {
                // An empty delta skips the loop, but OnComplete still runs in the finally block.
                if (delta.Items.Any())
                {
                    foreach(T entity in delta.Items)
                    {
                        try
                        {
                            DTO record = Transform(entity);

                            DTO current = await FindAsync(entity);
                            if (current != null)
                            {
                                FieldNames currentModifiedFields = FieldNames.From(current.ModifiedFields);
                                // The version is read from the VTS or PrimaryVTS column, depending
                                // on Mode.
                                SyncEntityVersion currentVersion = this.GetVersion(current);

                                // The row has no local changes, so the incoming record replaces
                                // it, its ModifiedFields is cleared and the cache is refreshed as
                                // the base for later merges.
                                if (currentVersion == SYNCED)
                                {
									// accept the update
                                    record.ModifiedFields = string.Empty;
                                    await InsertAsync(record, SYNCED, true, false);
                                    await InsertCachedAsync(record);
                                    await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                                }
                                else if (currentVersion > SYNCED)
                                {
									// retrieve saved data from last update at the time that this item was updated
                                    FieldNames lastUpdateModifiedFields = new FieldNames();

                                    // The cache holds the last record received for this entity;
                                    // diffing it against the incoming record gives the fields the
                                    // remote side changed since then.
                                    CACHDTO cach = await FindCachedAsync(entity);
                                    if (cach != null)
                                    {
                                        // from the last update of this item determine the fields modified
                                        lastUpdateModifiedFields.Add(CalculateChangedFields(cach, record));
                                    }
                                    else
                                    {
										// otherwise there was no last update (i.e. this is the first update) then
										// assume that all fields have changed
                                        lastUpdateModifiedFields.Add(GetAllDTOFields());
                                    }

                                    // items have been modified in both pending update and the merge location
                                    DTO mergedDTO = this.MergeEntity(current, currentModifiedFields, record, lastUpdateModifiedFields);
                                    // The merged row gets a higher version, so it stays pending
                                    // and the merged result is sent back in the next sync.
                                    await InsertAsync(mergedDTO, this.IncrementVersion(current), true, false);
                                    await InsertCachedAsync(record);
                                     
                                    await delta.OnCompleteItem(entity, SyncResult.MERGE);
                                }
                                else if (currentVersion < SYNCED)
                                {
                                    // A version below 1 is reported as rejected without writing
                                    // anything.
                                    await delta.OnCompleteItem(entity, SyncResult.REJECTED);
                                }
                            }
                            else
                            {
                                // An entity not known locally is inserted as synced, with an empty
                                // ModifiedFields list and a cache entry.
                                record.ModifiedFields = string.Empty;
                                await InsertAsync(record, SYNCED, false, false);
                                await InsertCachedAsync(record);
                                await delta.OnCompleteItem(entity, SyncResult.ACCEPTED);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one item is logged and reported as rejected, and the
                            // loop goes on with the next item.
                            Log.Error(ex.Message, ex);
                            await delta.OnCompleteItem(entity, SyncResult.REJECTED);
                        }
                    }
                }
            }
            finally
            {
                // Runs even if the loop throws, so the consumer always receives completion.
                await delta.OnComplete();
            }
        }

        #endregion

        #region Entity Merge Methods

        /// <summary>
        /// Optimistic merge of performance data
        /// </summary>
        /// <param name="left">Modified entity</param>
        /// <param name="leftModified">Fields modified from source</param>
        /// <param name="right">Entity to merge with</param>
        /// <param name="rightModified">Fields modified from target</param>
        /// <returns>Merged entity</returns>
        protected virtual DTO MergeEntity(DTO left, FieldNames leftModified, DTO right, FieldNames rightModified)
        {
            // merged is the same object as left, so setting its properties changes left.
            var merged = left;
            // The flags are read from left before any reassignment, so the result carries left's
            // stored flags in every branch, including when right is taken whole.
            FieldNames mergedModifiedFlags = FieldNames.From(merged.ModifiedFields);

			// if my modified source is empty then it's a remote change
            if (leftModified.IsEmpty)
            {
                // With no local changes the incoming record is taken as it is.
                merged = right;
            }
			// if the target doesn't modify anything then we can take the original
            else if (rightModified.IsEmpty)
            {
                merged = left;
            }
            else
            {
                // Each field the remote side changed is resolved by MergeEntityValue. Changed
                // values are written onto left and flagged, so the row stays marked as modified.
                Type type = typeof(DTO);
                foreach (string modifiedFieldName in rightModified.Values)
                {
                    // Names that are not properties of DTO are skipped.
                    PropertyInfo modifiedProperty = type.GetProperty(modifiedFieldName);
                    if (modifiedProperty != null)
                    {
						// retrieve the original value from entity, and the modified pending value
                        object originalValue = modifiedProperty.GetValue(left);
                        object modifiedValue = modifiedProperty.GetValue(right);

						// optimistically merge the values
                        var mergedValue = this.MergeEntityValue(modifiedProperty, left, originalValue, right, modifiedValue);

                        // if the source and destination values don't match then...
                        if (originalValue != mergedValue)
                        {
							// set the new value onto the merged entity
                            modifiedProperty.SetValue(merged, mergedValue);
                            mergedModifiedFlags.Add(modifiedFieldName);
                        }
                    }
                }
            }

            merged.ModifiedFields = mergedModifiedFlags.ToString();
            return merged;
        }

        /// <summary>
        /// By default the incoming value wins; subclasses can override this to resolve each
        /// property differently.
        /// </summary>
        protected virtual object MergeEntityValue(PropertyInfo property, DTO left, object lval, DTO right, object rval)
        {
            return rval;
        }
        #endregion

        #region SyncCatalog Methods

        /// <summary>
        /// In Primary mode the handle comes from PrimaryId and PrimaryVTS and is also stored on the
        /// entity. In the other mode it comes from Id and VTS. The handle is null when the chosen
        /// id is empty.
        /// </summary>
        public async Task<SyncEntityHandle?> GetSyncHandleAsync(SyncEntityProviderMode mode, T entity)
        {
            SyncEntityHandle? handle = null;
            DTO dto = await FindByIdentificationAsync(entity.Identification);

            if (mode == SyncEntityProviderMode.Primary)
            {
                if (!string.IsNullOrEmpty(dto.PrimaryId))
                {
                    handle = new SyncEntityHandle(dto.PrimaryId, new SyncEntityVersion(dto.PrimaryVTS));
                }
            }
            else if (!string.IsNullOrEmpty(dto.Id))
            {
                handle = new SyncEntityHandle(dto.Id, new SyncEntityVersion(dto.VTS));
            }

            if (mode == SyncEntityProviderMode.Primary)
            {
                entity.SyncHandlePrimary = handle;
            }

            return handle;
        }

        public async Task<T> GetEntityFromSyncHandleAsync(SyncEntityProviderMode mode, SyncEntityHandle handle)
        {
            // The lookup uses the id column for the given mode, and the first matching row is
            // returned.
            SQLBuilder builder = new SQLBuilder("select * from " + TableName);
            builder.Where(GetIdColumnName(mode) + " = ?");

            var entities = await this.GetDatabase().Connection.QueryAsync<DTO>(builder.Create(), handle.Id);
            DTO entityDTO = entities.FirstOrDefault();

            if (entityDTO != null)
            {
                return Transform(entityDTO);
            }

            return null;
        }

        /// <summary>
        /// Updates the status of the data update completing the sync event for an individual item (async).
        /// </summary>
        private async Task OnSyncCompleteItemAsync(T entity, SyncResult result)
        {
            // The version written depends on the result reported by the sync consumer.
            DTO dto = Transform(entity);

            switch (result)
            {
                case SyncResult.MERGE:
                case SyncResult.ACCEPTED:
                    // Accepted and merged items are marked synced (version 1), so they leave the
                    // modified set.
                    await InsertAsync(dto, SYNCED, true, false);
                    break;

                case SyncResult.REJECTED:
                    // A rejected item stays pending at version max(2, VTS): VTS 0 gives 2 and VTS
                    // 7 stays 7, so it is offered again in the next sync.
                    SyncEntityVersion synced = SYNCED_PENDING;
                    SyncEntityVersion nextVersion = new SyncEntityVersion(Math.Max(synced.vts, dto.VTS));
                    await this.InsertAsync(dto, nextVersion, true, false);
                    break;
            }

            // The notifier is called only after the row has been written.
            await _notifier.NotifyEntityUpdateAsync(entity, result);
        }

        private async Task OnSyncCompleteAsync()
        {
            await Task.FromResult(true);
        }

        #endregion

        #region Database Support Methods
        /// <summary>
        /// Uses a parameterized lookup on the Id column. An empty id returns null without querying.
        /// </summary>
        private async Task<DTO> FindByIdentificationAsync(string entityId)
        {
            if (string.IsNullOrEmpty(entityId))
            {
                return null;
            }

            SQLBuilder builder = new SQLBuilder("select * from " + TableName);
            builder.Where("Id = ?");

            return (await this.GetDatabase().Connection.QueryAsync<DTO>(builder.Create(), entityId)).FirstOrDefault();
        }

        private async Task<DTO> FindAsync(T entity)
        {
            if (entity == null)
            {
                return null;
            }

            DTO dto = await this.FindByIdentificationAsync(entity.Identification);

            SyncEntityHandle? handle = null;
            // see if handle exists (and find using that)
            if (dto == null)
            {
                // The handle is chosen by this provider's Mode and matched against PrimaryId or Id
                // respectively.
                handle = ((Mode == SyncEntityProviderMode.Primary) ? entity.SyncHandlePrimary : entity.SyncHandleSecondary);
                if (handle != null && handle.Value.IsValid)
                {
                    SQLBuilder builder = new SQLBuilder("select * from " + TableName);
                    builder.Where(GetIdColumnName(this.Mode) + " = ?");

                    dto = (await this.GetDatabase().Connection.QueryAsync<DTO>(builder.Create(), handle.Value.Id)).FirstOrDefault();
                }
            }
            
            return dto;
        }

        /// <summary>
        /// Outside Primary mode this assigns Id and VTS before writing. In Primary mode the DTO is
        /// written with the values it already has.
        /// </summary>
        private async Task InsertAsync(DTO data, SyncEntityVersion version, bool orUpdate, bool useExistingValues)
        {
            DTO current = await this.FindByIdentificationAsync(data.Id);
            if (Mode != SyncEntityProviderMode.Primary)
            {
                if (current != null && orUpdate)
                {
                    // When updating, the DTO keeps its own Id if it has one. useExistingValues
                    // keeps the stored primary-side handle, so a local save does not erase it.
                    if (string.IsNullOrEmpty(data.Id))
                    {
                        data.Id = current.Id;
                    }

                    if (useExistingValues)
                    {
                        data.PrimaryId = current.PrimaryId;
                        data.PrimaryVTS = current.PrimaryVTS;
                    }
                }
                else if (current != null)
                {
                    // On a plain insert that matches a stored row, the stored Id is used.
                    data.Id = current.Id;
                }
                else if (string.IsNullOrEmpty(data.Id))
                {
                    // A new row with no Id gets a GUID in "n" format, which is 32 hex digits with
                    // no hyphens.
                    data.Id = Guid.NewGuid().ToString("n");
                }

                data.VTS = version.vts;
            }

            DBDataSanitize.Sanitize(data);

            // InsertOrReplace overwrites the row with the same primary key; a plain insert adds a
            // new row.
            if (orUpdate)
            {
                await this.GetDatabase().Connection.InsertOrReplaceAsync(data);
            }
            else
            {
                await this.GetDatabase().Connection.InsertAsync(data);
            }
        }

        private async Task<CACHDTO> FindCachedAsync(T entity)
        {
            if (entity == null)
            {
                return null;
            }

            SQLBuilder builder = new SQLBuilder("select * from " + CachedTableName);
            builder.Where("Id = ?");

            // The cache is keyed by the entity's Identification, not by its sync handle.
            return (await this.GetDatabase().Connection.QueryAsync<CACHDTO>(builder.Create(), entity.Identification)).FirstOrDefault();
        }

        private async Task InsertCachedAsync(DTO data)
        {
            // If the cached instance is not a CACHDTO, nothing is cached, and later merges treat
            // every field as changed.
            CACHDTO cachedDTO = data.CreateCachedInstance() as CACHDTO;
            if (cachedDTO != null)
            {
                await this.GetDatabase().Connection.InsertOrReplaceAsync(cachedDTO);
            }
        }
        #endregion

        // Helpers

        private SyncEntityVersion GetVersion(DTO data)
        {
            // Mode decides which column's version governs the accept, merge and reject decisions.
            if (this.Mode == SyncEntityProviderMode.Primary)
            {
                return new SyncEntityVersion(data.PrimaryVTS);
            }
    
            return new SyncEntityVersion(data.VTS);
        }

        private string GetIdColumnName(SyncEntityProviderMode mode)
        {
            return mode == SyncEntityProviderMode.Primary ? "PrimaryId" : "Id";
        }

        private string GetVTSColumnName(SyncEntityProviderMode mode)
        {
            return mode == SyncEntityProviderMode.Primary ? "PrimaryVTS" : "VTS";
        }

        /// <summary>
        /// Compares every public DTO property not marked IgnoreModified. Null against non-null
        /// counts as a change, and two nulls do not. Boxed values are compared with Equals, so 5
        /// and 5 match.
        /// </summary>
        private HashSet<string> CalculateChangedFields(DTO current, DTO updated)
        {
            HashSet<string> hash = new HashSet<string>();

            PropertyInfo[] allProperties = typeof(DTO).GetProperties();
            foreach (PropertyInfo prop in allProperties)
            {
                if (prop.GetCustomAttribute<IgnoreModifiedAttribute>(true) == null)
                {
                    object currentValue = prop.GetValue(current);
                    object updatedValue = prop.GetValue(updated);
                    if (((currentValue == null) && (updatedValue != null)) ||
                        ((currentValue != null) && (updatedValue == null)) ||
                        ((currentValue != null) && (!currentValue.Equals(updatedValue))))
                    {
                        hash.Add(prop.Name);
                    }
                }
            }

            return hash;
        }

        /// <summary>
        /// Uses the same property filter as CalculateChangedFields, so "all fields" and "changed
        /// fields" share one name set.
        /// </summary>
        private HashSet<string> GetAllDTOFields()
        {
            HashSet<string> hash = new HashSet<string>();

            PropertyInfo[] allProperties = typeof(DTO).GetProperties();
            foreach (PropertyInfo prop in allProperties)
            {
                if (prop.GetCustomAttribute<IgnoreModifiedAttribute>(true) == null)
                {
                    hash.Add(prop.Name);
                }
            }

            return hash;
        }

        /// <summary>
        /// Empty identifiers add no filter, so the query covers all rows for that dimension. Single
        /// quotes are doubled to keep the value inside the literal; for example, a'b becomes
        /// 'a''b'.
        /// </summary>
        protected void BuildContextClause(SQLBuilder builder, SyncEntityContext context)
        {
            if (!string.IsNullOrEmpty(context.OrganizationIdentifier))
            {
                builder.Where("OrganizationId = '" + context.OrganizationIdentifier.Replace("'", "''") + "'");
            }

            if (!string.IsNullOrEmpty(context.AthleteIdentifier))
            {
                builder.Where("AthleteId = '" + context.AthleteIdentifier.Replace("'", "''") + "'");
            }
        }
    }
}
