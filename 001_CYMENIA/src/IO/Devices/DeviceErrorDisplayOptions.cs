namespace CYMENIA.IO.Devices
{
    /// <summary>
    /// None is the zero value, so unset options mean None.
    /// </summary>
    public enum DeviceErrorDisplayOptions
    {
        None,
        SubtleAlert,
        DismissableAlert
    }

    public static class DeviceErrorDisplayOptionsHelper
    {
        /// <summary>
        /// Fatal errors and warnings need the user's attention, recalibration notices only pass by,
        /// and diagnostic errors are recorded without being shown.
        /// </summary>
        public static DeviceErrorDisplayOptions GetErrorDisplayOption(DeviceError error)
        {
            switch (error.ErrorLevel)
            {
                case DeviceErrorLevel.Fatal:
                case DeviceErrorLevel.Warning:
                    return DeviceErrorDisplayOptions.DismissableAlert;
                case DeviceErrorLevel.Calibrating:
                    return DeviceErrorDisplayOptions.SubtleAlert;
                default:
                    return DeviceErrorDisplayOptions.None;
            }
        }
    }
}
