using System;
using CYMENIA.BaseTypes;
using CYMENIA.Services;

namespace CYMENIA.Util
{
    /// <summary>
    /// A repeating timer on the platform's timer service (IDeviceTimerFactory). It starts when it
    /// is made; it stops when the callback returns false, which also disposes it, or when it is
    /// disposed.
    /// </summary>
    public class DeviceTimer : BaseDisposable
    {
        public DeviceTimer(string name, TimeSpan interval, Func<bool> callback)
        {
            Name = name;
            DefaultServiceLocator.Get<IDeviceTimerFactory>().StartTimer(interval, () =>
            {
                if (IsDisposed)
                    return false;
                if (!callback())
                    Dispose();
                return !IsDisposed;
            });
        }

        public string Name { get; }
    }
}
