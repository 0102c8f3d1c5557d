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
}
