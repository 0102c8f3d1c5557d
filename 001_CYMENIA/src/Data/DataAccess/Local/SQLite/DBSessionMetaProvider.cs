/*
 * Stores session metadata in the SessionMetaDTO table through the generic sync entity provider and
 * adds athlete-level queries over that table. Rows with a null StartTime count as plans. They are
 * kept out of record lists, out of the last-deleted lookup and, through GetAdditionalFilter, out
 * of the base class's own queries. During merging, State gets special handling so that a session
 * open here, or one already complete, keeps its state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CYMENIA.Data.DataAccess.Local.SQLite.DTO;
using CYMENIA.Data.DataAccess.Local.SQLite.Transform;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.Model;
using CYMENIA.Data.Protocols;
using CYMENIA.Util;
using CYMENIA.Common.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite
{
    internal class DBSessionMetaProvider :
            DBSyncEntityProvider<
                SessionMeta,
                SessionMetaDTO,
                CacheSessionMetaDTO>
    {
        #region Constructors

        public DBSessionMetaProvider(DBProvider database, ISyncEntityNotifier notifier)
            : base("DBSessionMetaProvider", "SessionMetaDTO", SyncEntityProviderMode.Secondary, database, notifier)
        {
        }

        #endregion

        #region Public Methods

        public async Task<int> GetSessionCount(Athlete athlete)
        {
            // Counts by AthleteId alone, without the Deleted or StartTime filters used elsewhere,
            // so deleted sessions and plans are included.
            var query = new SQLBuilder("select " + " Count(*)" + " from " +
                TableName);
            query.Where("AthleteId = ?");

            return await GetDatabase().Connection.ExecuteScalarAsync<int>(
                query.Create(), athlete.Identification);
        }

        public async Task<List<SessionRecord>> LoadAllRecordsAsync(SyncEntityContext context)
        {
            var query = new SQLBuilder("select" + " * "
                + "from " + TableName);

            BuildContextClause(query, context);
            query.Where("StartTime IS NOT NULL"); // Filter out plans
            query.Where("Deleted = 0");

            // Rows are read as SessionRecordDTO and mapped to SessionRecord; they are not loaded
            // as full SessionMeta models.
            return (await GetDatabase().Connection.QueryAsync<SessionRecordDTO>(
                    query.Create())
                ).Select(DataTransformer.Transform).ToList();
        }

        /// <summary>
        /// The id of the athlete's session deleted last, or null when none is deleted. A soft
        /// delete rewrites the row, which gives it the table's highest rowid, so the deleted row
        /// with the highest rowid is the latest deletion.
        /// </summary>
        public async Task<string> FindLastDeletedIdentificationAsync(Athlete athlete)
        {
            var query = new SQLBuilder("select Id from " + TableName);
            query.Where("AthleteId = ?");
            query.Where("Deleted = 1");
            query.Where("StartTime IS NOT NULL");

            // ORDER BY and LIMIT are appended after Create because they must follow the WHERE
            // clauses. With no matching row, the scalar is null.
            return await GetDatabase().Connection.ExecuteScalarAsync<string>(
                query.Create() + " ORDER BY rowid DESC LIMIT 1", athlete.Identification);
        }

        #endregion

        #region DBSyncEntityProvider

        protected override SessionMeta CreateNew(SyncEntityContext context, string entityId)
        {
            // Builds a fresh session for the context's athlete: zero weight and height in
            // kilograms and centimetres, the local time zone name and its current UTC offset,
            // state Ready, the current SystemMeta and no devices.
            return new SessionMeta(
                false,
                context.OrganizationIdentifier,
                entityId,
                SyncEntityVersion.ZERO,
                new SessionAthlete(
                    context.AthleteIdentifier,
                    0, CYMENIA.Common.Data.Units.WeightUnit.Kilogram,
                    0, CYMENIA.Common.Data.Units.HeightUnit.Centimeter),
                null, null,
                TimeZoneInfo.Local.DisplayName,
                TimeZoneInfo.Local.GetUtcOffset(DateTime.Now),
                "", "",
                SessionState.Ready,
                null,
                SystemMeta.Create(),
                new List<DeviceMeta>(),
                null,
                null,
                null);
        }

        protected override string GetAdditionalFilter()
        {
            return " StartTime IS NOT NULL "; // Filter out plans
        }

        protected override SessionMeta Transform(SessionMetaDTO value)
        {
            return DataTransformer.Transform(value);
        }

        protected override SessionMetaDTO Transform(SessionMeta value)
        {
            return DataTransformer.Transform(value);
        }

        protected override object MergeEntityValue(PropertyInfo property, SessionMetaDTO left, object lval, SessionMetaDTO right, object rval)
        {
            // Only State gets custom handling. Every other property, and State when both sides
            // agree, takes the right-hand value.
            if (property.Name == nameof(SessionMeta.State))
            {
                // Do not allow state to be downgraded
                if (left.State != right.State)
                {
                    // If the differing row belongs to the session currently open in the
                    // SessionManager, the left value is kept.
                    var sessionManager = DefaultServiceLocator.Get<SessionManager>();
                    if (sessionManager.HasCurrentSession)
                    {
                        if (sessionManager.CurrentSession.Identification == left.Id)
                        {
                            return left.State;
                        }
                    }

                    // State is stored as text, and an unparsable left value counts as Ready.
                    // Example: left "Complete" with right "Ready" gives "Complete", and left
                    // "Ready" with right "Complete" also gives "Complete", taken from the right
                    // side.
                    var leftState = EnumUtil.Parse<SessionState>(left.State, SessionState.Ready);

                    if (leftState == SessionState.Complete)
                    {
                        return left.State;
                    }

                    return right.State;
                }
            }

            return rval;
        }

        #endregion
    }
}
