using System;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.Util
{
    /// <summary>
    /// Disposal during teardown: a null value is skipped and a failing Dispose is logged, so the
    /// remaining values are still disposed.
    /// </summary>
    public static class DisposeUtil
    {
        public static void SafeDispose(IDisposable value)
        {
            if (value == null) return;
            try
            {
                value.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(value.GetType().Name + ": dispose failed; " + ex.Message);
            }
        }
    }
}
