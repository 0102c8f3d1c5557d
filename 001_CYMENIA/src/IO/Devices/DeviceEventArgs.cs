/*
 * Base event data naming the device an event concerns; because the constructor is protected, only
 * derived types create it.
 */
using System;

namespace CYMENIA.IO.Devices
{
    public class DeviceEventArgs : EventArgs
    {
        public IDevice Device { get; private set; }

        protected DeviceEventArgs(IDevice device)
        {
            Device = device;
        }
    }
}
