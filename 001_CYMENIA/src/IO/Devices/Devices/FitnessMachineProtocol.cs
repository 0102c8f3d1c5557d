namespace CYMENIA.IO.Devices.Devices
{
    /// <summary>
    /// Represents an FTMS peer profile that can be connected to.
    /// </summary>
    public enum FitnessMachineProtocol
    {
        /// <summary>
        /// FTMS is listed first, so it is the default value of this enum.
        /// </summary>
        FTMS,
        FEC
    }
}
