/*
 * Extension method that turns a device state into a label. Three states get custom text, and
 * Recording shows as "Ready".
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public static class PeldeTixDeviceStateHelper
    {
        public static string GetDisplayString(this PeldeTixDeviceState state)
        {
            switch (state)
            {
                case PeldeTixDeviceState.Recording:
                    return "Ready";
                case PeldeTixDeviceState.CalibrateFlowSensor:
                    return "Flow Calibration";
                case PeldeTixDeviceState.Calibrating:
                    return "O2 Calibration";
                default:
                    // Other states fall back to their enum member name; a value with no named
                    // member makes Enum.GetName return null.
                    return Enum.GetName(typeof(PeldeTixDeviceState), state);
            }
        }
    }
}
