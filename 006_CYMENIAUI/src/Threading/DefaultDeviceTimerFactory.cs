/*
 * Implements IDeviceTimerFactory with Device.StartTimer, which keeps calling the callback while it
 * returns true.
 */
using System;
using CYMENIA.Services;
using Xamarin.Forms;

namespace CYMENIA.UI.Threading
{
    public class DefaultDeviceTimerFactory : IDeviceTimerFactory
    {
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Device.StartTimer(interval, callback);
        }
    }
}
