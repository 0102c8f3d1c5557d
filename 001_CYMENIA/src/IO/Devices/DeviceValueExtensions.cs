using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace CYMENIA.IO.Devices
{
    /// <summary>
    /// Named values kept with a device rather than with a handler, so a trainer's targets and
    /// ranges survive the handler being rebuilt after a reconnect. They live as long as the device
    /// object and are not saved. A change is announced through IDevice.DeviceValueChanged.
    /// </summary>
    public static class DeviceValueExtensions
    {
        private static readonly ConditionalWeakTable<IDevice, ConcurrentDictionary<string, object>> Values =
            new ConditionalWeakTable<IDevice, ConcurrentDictionary<string, object>>();

        /// <summary>
        /// defaultValue is returned while nothing is stored under key, or a value of another type
        /// is.
        /// </summary>
        public static T GetDeviceValue<T>(this IDevice device, string key, T defaultValue)
        {
            if (device != null && Values.TryGetValue(device, out var values)
                && values.TryGetValue(key, out var value) && value is T typed)
            {
                return typed;
            }
            return defaultValue;
        }

        public static void SetDeviceValue<T>(this IDevice device, string key, T value)
        {
            if (device == null)
            {
                return;
            }
            var values = Values.GetOrCreateValue(device);
            var changed = !values.TryGetValue(key, out var previous) || !Equals(previous, value);
            values[key] = value;

            // Listeners hear only real changes, e.g. a trainer repeating the same target is quiet.
            if (changed)
            {
                device.NotifyDeviceValueChanged(key, value);
            }
        }
    }
}
