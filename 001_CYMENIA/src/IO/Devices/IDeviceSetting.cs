namespace CYMENIA.Data
{
    /// <summary>
    /// One kind of per-device setting. DeviceSettingsData keeps at most one instance per concrete
    /// type and stores them with their type names, so an implementation needs nothing more than a
    /// public parameterless constructor and serializable properties.
    /// </summary>
    public interface IDeviceSetting
    {
    }
}
