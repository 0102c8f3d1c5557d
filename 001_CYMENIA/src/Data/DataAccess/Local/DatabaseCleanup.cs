/*
 * Periodic cleanup migration that asks DBProvider to clean the database with a 60-day age limit
 * and reports success once that call completes.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Data.DataAccess.Local.SQLite;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.Data.DataAccess.Local
{
	/// <summary>
	/// Purges synced deleted sessions older than 60 days from the sqlite database. 
	/// </summary>
	public class DatabaseCleanup : DataMigration
	{
		public DatabaseCleanup() : base( "Cleanup Database" )
		{
		}

		public override async Task<bool> IsRequiredAsync()
		{
			// Runs on every fifth day of the year: day 35 gives 35 % 5 == 0, while day 36 does
			// not.
			return await Task.FromResult( DateTime.Now.DayOfYear % 5 == 0 );
		}

		public override async Task<bool> Perform( IDataMigrationProgress progress )
		{
			var dbProvider = DefaultServiceLocator.Get<DBProvider>();
			await dbProvider.CleanDatabase( TimeSpan.FromDays( 60 ) );
			return true;
		}

		protected override async Task OnInitializeAsync()
		{
			await NoOp.Task();
		}
	}
}
