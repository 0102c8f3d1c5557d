/*
 * Holds one device's settings as a JSON-serialized list of IDeviceSetting objects, at most one per
 * runtime type once set through SetSettings. Init must be called after creation or deserialization
 * before any getter or setter. It builds the by-type index from the list and attaches the
 * DeviceSettingsManager. SetSettings replaces the entry of the same type in both list and index
 * under a lock, then saves the whole object in the background when a manager is attached.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using CYMENIA.BaseTypes;
using CYMENIA.Threading;

namespace CYMENIA.Data
{
    [JsonObject]
    public class DeviceSettingsData
    {
        public DeviceSettingsData()
            : this(string.Empty) // forcing a string to fix N7551
        {
        }

        public DeviceSettingsData(string identification)
        {
            _identifier = identification;
        }

        [JsonIgnore]
        public string DeviceIdentification
        {
            get { return _identifier; }
        }

        public IEnumerable<IDeviceSetting> GetAllSettings()
        {
            if (!_initialized)
                throw new InvalidOperationException("Initialization required");

            lock (_sync)
            {
                // Returns a copy taken under the lock, so callers can enumerate it while
                // SetSettings changes the list.
                return new List<IDeviceSetting>(_settings);
            }
        }

        public T GetSettings<T>()
            where T : IDeviceSetting, new()
        {
            if (!_initialized)
                throw new InvalidOperationException("Initialization required");

            IDeviceSetting value = null;
            _settingsByType.TryGetValue(typeof(T), out value);
            if (value != null && value.GetType() == typeof(T))
                return (T)value;

            // When nothing of exactly type T is stored, a new default T is returned but not
            // stored; a caller must pass it to SetSettings to keep its changes.
            return new T();
        }

        public void SetSettings(IDeviceSetting value)
        {
            if (value == null)
                return;

            if (!_initialized)
                throw new InvalidOperationException("Initialization required");

            var type = value.GetType();
            lock (_sync)
            {
                _settings.RemoveAll(x => x.GetType() == type);
                _settingsByType[type] = value;
                _settings.Add(value);
            }

            if (_manager != null) // Async save in background if this is at runtime
                ThreadHelper.Forget(_manager.SaveAsync(this));
        }

        internal void Init(DeviceSettingsManager manager)
        {
            // Only the first call has an effect, so the first manager passed stays attached; a
            // null manager leaves later changes unsaved.
            if (!_initialized)
            {
                _initialized = true;
                _manager = manager;
                foreach (var item in _settings)
                {
                    _settingsByType[item.GetType()] = item;
                }
            }
        }


        [JsonProperty("deviceIdentifier")]
        private readonly string _identifier = null;

        [JsonIgnore]
        private bool _initialized = false;

        [JsonIgnore]
        private DeviceSettingsManager _manager = null;

        //***********************
        //** JSON Serializable **
        //***********************
        [JsonProperty("deviceSettings")]
        private readonly List<IDeviceSetting> _settings = new List<IDeviceSetting>();

        //*******************
        //** Runtime Stuff **
        //*******************
        [JsonIgnore]
        private readonly Dictionary<Type, IDeviceSetting> _settingsByType = new Dictionary<Type, IDeviceSetting>();

        [JsonIgnore]
        private object _sync = new object();
    }
}
