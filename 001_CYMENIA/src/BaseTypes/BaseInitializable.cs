/*
 * Wraps a subclass's OnInitializeAsync hook. InitializeAsync returns early once initialized or
 * while a run is in progress. It always clears the busy flag, so a run that throws leaves
 * Initialized false and can be retried.
 */
using System;
using System.Threading.Tasks;

namespace CYMENIA.BaseTypes
{
    public abstract class BaseInitializable : BaseDisposable, IInitializable
    {
        protected abstract Task OnInitializeAsync();

        #region Properties

        public bool Initialized { get; protected set; }
        public bool IsInitializing { get; private set; }

        #endregion
        #region Operations

        public async Task InitializeAsync()
        {
            if (this.Initialized)
                return;

            // A concurrent call returns at once and does not wait for the running initialization.
            if (this.IsInitializing)
                return;

            this.IsInitializing = true;

            try
            {
                await this.OnInitializeAsync();
                this.Initialized = true;
            }
            finally
            {
                this.IsInitializing = false;
            }
        }

        #endregion
    }
}
