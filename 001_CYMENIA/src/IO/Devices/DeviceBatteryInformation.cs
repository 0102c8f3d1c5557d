/*
 * Holds a device's battery readings and keeps a coarse State in step with them. Each setter is
 * internal to the assembly and recomputes State through UpdateBatteryState only when its value
 * actually changes.
 */
using CYMENIA.BaseTypes;

namespace CYMENIA.IO.Devices
{
    public class DeviceBatteryInformation :
        BaseObservableObject
    {
        private byte _level;
        private DeviceBatteryState _batteryState;
        private bool? _isCharging;
        private bool? _isFullyCharged;

        internal DeviceBatteryInformation()
        {
            // State starts at None and stays there until a reading changes, even though a level of
            // 0 alone would map to Empty.
            _batteryState = DeviceBatteryState.None;
        }

        public byte Level
        {
            get { return _level; }
            internal set
            {
                if (SetProperty(ref _level, value))
                {
                    UpdateBatteryState();
                }
            }
        }

        public DeviceBatteryState State
        {
            get { return _batteryState; }
            internal set { SetProperty(ref _batteryState, value); }
        }

        public bool? IsCharging
        {
            get { return _isCharging; }
            internal set
            {
                if (SetProperty(ref _isCharging, value))
                {
                    UpdateBatteryState();
                }
            }
        }

        public bool? IsFullyCharged
        {
            get { return _isFullyCharged; }
            internal set
            {
                if (SetProperty(ref _isFullyCharged, value))
                {
                    UpdateBatteryState();
                }
            }
        }

        private void UpdateBatteryState()
        {
            DeviceBatteryState state;
            // Charging overrides the level. A null IsCharging counts as not charging, and
            // IsFullyCharged plays no part in the result.
            if (_isCharging.HasValue && _isCharging.Value)
            {
                state = DeviceBatteryState.Charging;
            }
            else
            {
                var level = this.Level;
                // Bands by level: 96 and above is Full, 66 to 95 High, 26 to 65 Medium, 3 to 25
                // Low, and 0 to 2 Empty. Since the level is a byte, a value above 100 also counts
                // as Full.
                if (level > 95)
                {
                    state = DeviceBatteryState.Full;
                }
                else if (level > 65)
                {
                    state = DeviceBatteryState.High;
                }
                else if (level > 25)
                {
                    state = DeviceBatteryState.Medium;
                }
                else if (level > 2)
                {
                    state = DeviceBatteryState.Low;
                }
                else
                {
                    state = DeviceBatteryState.Empty;
                }
            }
            // Set through the property, so observers of State are notified only when the band
            // changes.
            State = state;
        }

        public override string ToString()
        {
            // The doubled braces print literal braces around the fields, and State is not
            // included.
            return $"{{Level={Level}, IsCharging={IsCharging}, IsFullyCharged={IsFullyCharged}}}";
        }
    }
}
