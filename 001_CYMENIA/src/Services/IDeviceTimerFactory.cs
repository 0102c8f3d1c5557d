/*
 * Starts a timer that calls a bool-returning callback at the given interval.
 */
using System;

namespace CYMENIA.Services
{
    public interface IDeviceTimerFactory
    {
        void StartTimer(TimeSpan interval, Func<bool> callback);
    }
}
