/*
 * Defines the event-argument types used for PeldeTix device events. Each type holds what was
 * reported with one event in read-only properties set by its constructor. PeldeTixDeviceEventArgs
 * carries no data, and the syringe type bundles four values.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.EventArgs
{
    /// <summary>
    /// Used for events that carry no payload beyond the notification itself.
    /// </summary>
    public class PeldeTixDeviceEventArgs : System.EventArgs
    {
        public PeldeTixDeviceEventArgs()
        {
        }
    }

    /// <summary>
    /// Carries a PeldeTixDeviceState for state-change notifications.
    /// </summary>
    public class PeldeTixDeviceStateEventArgs : System.EventArgs
    {
        public PeldeTixDeviceStateEventArgs(PeldeTixDeviceState value)
        {
            Value = value;
        }

        public PeldeTixDeviceState Value { get; }
    }

    /// <summary>
    /// Carries a PeldeTixDeviceSubState, kept separate from the main device state.
    /// </summary>
    public class PeldeTixDeviceSubStateEventArgs : System.EventArgs
    {
        public PeldeTixDeviceSubStateEventArgs(PeldeTixDeviceSubState value)
        {
            Value = value;
        }

        public PeldeTixDeviceSubState Value { get; }
    }

    /// <summary>
    /// Carries a BreathState value.
    /// </summary>
    public class PeldeTixDeviceBreathStateEventArgs : System.EventArgs
    {
        public PeldeTixDeviceBreathStateEventArgs(BreathState value)
        {
            Value = value;
        }

        public BreathState Value { get; }
    }

    /// <summary>
    /// Carries the mask size, using the VO2MaskSize type from Common.Data.
    /// </summary>
    public class PeldeTixDeviceMaskSizeEventArgs : System.EventArgs
    {
        public PeldeTixDeviceMaskSizeEventArgs(Common.Data.VO2MaskSize value)
        {
            Value = value;
        }

        public Common.Data.VO2MaskSize Value { get; }
    }

    /// <summary>
    /// Carries the venturi size, using the VO2VenturiSize type from Common.Data.
    /// </summary>
    public class PeldeTixDeviceVenturiSizeEventArgs : System.EventArgs
    {
        public PeldeTixDeviceVenturiSizeEventArgs(Common.Data.VO2VenturiSize value)
        {
            Value = value;
        }

        public Common.Data.VO2VenturiSize Value { get; }
    }

    /// <summary>
    /// Carries the idle-timeout mode reported for the device.
    /// </summary>
    public class PeldeTixDeviceIdleTimeoutModeEventArgs : System.EventArgs
    {
        public PeldeTixDeviceIdleTimeoutModeEventArgs(VO2IdleTimeoutModes value)
        {
            Value = value;
        }

        public VO2IdleTimeoutModes Value { get; }
    }

    /// <summary>
    /// Bundles syringe calibration data: the breath count, goal volume, progress and
    /// VO2SyringeVenturiFlags, all fixed when the object is constructed.
    /// </summary>
    public class PeldeTixDeviceSyringeEventArgs : System.EventArgs
    {
        public PeldeTixDeviceSyringeEventArgs(int breathCount, float goalVolume, float progress, VO2SyringeVenturiFlags flags)
        {
            BreathCount = breathCount;
            GoalVolume = goalVolume;
            Progress = progress;
            Flags = flags;
        }

        public int BreathCount { get; }
        public float GoalVolume { get; }
        public VO2SyringeVenturiFlags Flags { get; }
        public float Progress { get; }
    }

    /// <summary>
    /// Wraps a DeviceError so that it can be raised as an event.
    /// </summary>
    public class PeldeTixDeviceErrorEventArgs : System.EventArgs
    {
        public PeldeTixDeviceErrorEventArgs(DeviceError error)
        {
            Value = error;
        }

        public DeviceError Value { get; }
    }
}
