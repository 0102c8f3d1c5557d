/*
 * Base for named data migrations: a subclass says whether it is needed through IsRequiredAsync and
 * runs through Perform, and may use the protected helpers to copy athletes and their sessions from
 * one set of providers to another. The helpers go athlete by athlete, then session by session,
 * reporting progress at each step. They log each failure and carry on, and they skip any entity
 * that the migration provider already records as migrated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data.Model;
using CYMENIA.Util;

namespace CYMENIA.Data.DataAccess.Local
{
	public abstract class DataMigration : BaseInitializable
	{
		/// <summary>
		/// Label given by the subclass constructor, such as "Cleanup Database".
		/// </summary>
		public string Name { get; }

		public abstract Task<bool> IsRequiredAsync();
		public abstract Task<bool> Perform( IDataMigrationProgress progress );

		public DataMigration( string name )
		{
			Name = name;
		}

		/// <summary>
		/// Throws ObjectDisposedException, named after the runtime type, once the inherited
		/// IsDisposed flag is set.
		/// </summary>
		protected void CheckNotDisposed()
		{
			if ( IsDisposed )
				throw new ObjectDisposedException( GetType().Name );
		}

		/// <summary>
		/// Migrates every athlete of the source organization into the target organization. Returns
		/// false if any athlete step threw or any session pass reported failure.
		/// </summary>
		protected async Task<bool> Perform(
			string migrationName,
			IMigrationDataAccessProvider migrationDataProvider,
			string sourceOrganizationIdentification,
			string targetOrganizationIdentification,
			string targetIdentifierPrefix,
			IAthleteDataAccessProvider source,
			IAthleteDataAccessProvider target,
			ISessionDataAccessProvider sourceSessionProvider,
			ISessionDataAccessProvider targetSessionProvider,
			List<Athlete> migratedAthletes,
			IDataMigrationProgress progress )
		{
			var success = true;
			var sourceAthletes = await source.LoadAllAsync( sourceOrganizationIdentification, true );
			var total = sourceAthletes.Count();
			var count = 0;
			
			foreach ( var sourceAthlete in sourceAthletes )
			{
				try
				{
					// The counter is raised before reporting, so with three athletes progress
					// reads 1 of 3, 2 of 3, then 3 of 3.
					progress.OnProgress( "Migrate Athlete", ++count, total );

					var targetAthlete = await PerformAthleteMigration(
						migrationName,
						migrationDataProvider,
						targetOrganizationIdentification,
						targetIdentifierPrefix,
						sourceAthlete,
						source,
						target,
						sourceSessionProvider );

					// A null result means the athlete was already recorded as migrated, so its
					// sessions are not visited in this run.
					if ( targetAthlete is object )
					{
						if ( !await PerformAthleteSessionMigration( migrationName, migrationDataProvider, targetIdentifierPrefix, sourceAthlete, sourceSessionProvider, targetAthlete, targetSessionProvider, progress ) )
						{
							success = false;
						}
					}
				}
				catch ( Exception ex )
				{
					// One failing athlete does not stop the loop; the error is logged and the
					// overall result becomes false.
					success = false;
					Log.Error( $"{migrationName} migration failed for athlete: {sourceAthlete.Identification} " + ex.Message, ex );
				}
			}
			return success;
		}

		protected virtual async Task<Athlete> PerformAthleteMigration( string migrationName, IMigrationDataAccessProvider migrationDataProvider, string targetOrganizationIdentification, string targetIdentifierPrefix, Athlete sourceAthlete, IAthleteDataAccessProvider source, IAthleteDataAccessProvider target, ISessionDataAccessProvider sourceSessionProvider )
		{
			Athlete targetAthlete = null;
			// The target id is the source id with a prefix, so prefix "T" and id "17" give "T-17",
			// and repeated runs resolve to the same target entity.
			var targetEntityIdentifier = $"{targetIdentifierPrefix}-{sourceAthlete.Identification}";
			var isComplete = await migrationDataProvider.IsAthleteMigrationCompleteAsync( sourceAthlete.Identification, targetEntityIdentifier );

			if ( !isComplete )
			{
				targetAthlete = await target.LoadAsync( targetOrganizationIdentification, targetEntityIdentifier );
				targetAthlete.CopyValuesFrom( sourceAthlete );
				await target.SaveAsync( targetAthlete );
				// The marker is written only after the save, so if saving throws, the athlete
				// stays unmarked and is retried on a later run.
				await migrationDataProvider.SaveAthleteMigrationAsync( sourceAthlete.Identification, targetAthlete.Identification );
			}

			return targetAthlete;
		}

		/// <summary>
		/// Migrates all sessions of one athlete. A session counts as failed only when
		/// PerformSessionMigration throws, because its returned value is not used.
		/// </summary>
		protected async Task<bool> PerformAthleteSessionMigration( string migrationName, IMigrationDataAccessProvider migrationDataProvider, string targetIdentifierPrefix, Athlete sourceAthlete, ISessionDataAccessProvider source, Athlete targetAthlete, ISessionDataAccessProvider target, IDataMigrationProgress progress )
		{
			var success = true;
			var sourceSessionRecords = await source.LoadAllAsync( sourceAthlete );
			var total = sourceSessionRecords.Count();
			var count = 0;

			foreach ( var sourceSessionRecord in sourceSessionRecords )
			{
				try
				{
					progress.OnProgress( "Migrate Session", ++count, total );
					await PerformSessionMigration( migrationName, migrationDataProvider, targetIdentifierPrefix, sourceSessionRecord, sourceAthlete, source, targetAthlete, target );
				}
				catch ( Exception ex )
				{
					success = false;
					Log.Error( $"{migrationName} migration failed for session: {sourceSessionRecord.Identification} " + ex.Message, ex );
				}
			}

			return success;
		}

		protected virtual async Task<bool> PerformSessionMigration( string migrationName, IMigrationDataAccessProvider migrationDataProvider, string targetIdentifierPrefix, SessionRecord sourceSessionRecord, Athlete sourceAthlete, ISessionDataAccessProvider source, Athlete targetAthlete, ISessionDataAccessProvider target )
		{
			// Uses the same prefixed id scheme as athletes, keyed by the session record's
			// identification.
			var targetEntityIdentifier = $"{targetIdentifierPrefix}-{sourceSessionRecord.Identification}";
			var isComplete = await migrationDataProvider.IsSessionMigrationCompleteAsync( sourceSessionRecord.Identification, targetEntityIdentifier );

			if ( !isComplete )
			{
				var sessionManager = DefaultServiceLocator.Get<SessionManager>();
				var sourceSession = await source.LoadAsync( sessionManager, sourceAthlete, sourceSessionRecord.Identification );
				var targetSession = await target.LoadAsync( sessionManager, targetAthlete, targetEntityIdentifier );
				// Meta and Data are copied separately into the target session before it is saved.
				targetSession.Meta.CopyValuesFrom( sourceSession.Meta );
				targetSession.Data.CopyValuesFrom( sourceSession.Data );
				await target.SaveAsync( targetSession, false );
				// As with athletes, the marker follows the save, so a failed save leaves the
				// session to be retried.
				await migrationDataProvider.SaveSessionMigrationAsync( sourceSession.Identification, targetSession.Identification );
			}
			// Returns true on every path; failures show up only as exceptions.
			return true;
		}
	}
}
