/*
 * Base for disposable types: the OnDispose hook runs only from Dispose(), at most once. The
 * finalizer passes false, which skips the hook, so it does nothing.
 */
using System;
using Newtonsoft.Json;

namespace CYMENIA.BaseTypes
{
    public abstract class BaseDisposable : IDisposable
    {
        public BaseDisposable()
        {
            this.IsDisposed = false;
        }

        ~BaseDisposable()
        {
            this.Dispose(false);
        }

        [JsonIgnore]
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && !this.IsDisposed)
            {
                // Set before the hook, so a repeat Dispose call skips it even if OnDispose throws.
                this.IsDisposed = true;
                this.OnDispose(disposing);
            }
        }

        protected virtual void OnDispose(bool disposing)
        {

        }
    }
}
