/*
 * Copies access data from the primary provider to the secondary one, after initializing whichever
 * of them implement IInitializable.
 */
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;

namespace CYMENIA.Data.DataAccess.Sync.Internal
{
	internal class EntityAccessWorker
	{
		private readonly IEntityAccessProvider _primary;
		private readonly IEntityAccessProvider _secondary;

		/// <summary>
		/// Note the argument order: secondary comes first, primary second.
		/// </summary>
		public EntityAccessWorker( IEntityAccessProvider secondary, IEntityAccessProvider primary )
		{
			_primary = primary;
			_secondary = secondary;
		}

		public async Task InitializeAsync()
		{
			if ( _primary is IInitializable )
			{
				await ( _primary as IInitializable ).InitializeAsync();
			}

			if ( _secondary is IInitializable )
			{
				await ( _secondary as IInitializable ).InitializeAsync();
			}
		}

		public async Task<bool> PerformAsync( SyncEntityContext context, CancellationToken? cancelToken = null )
		{
			// Reads all access for the context from primary and writes it to secondary; the token
			// is ignored and the result is always true.
			var access = await _primary.GetAllAccessAsync( context );
			await _secondary.SetAllAccessAsync( access );
			return true;
		}
	}
}
