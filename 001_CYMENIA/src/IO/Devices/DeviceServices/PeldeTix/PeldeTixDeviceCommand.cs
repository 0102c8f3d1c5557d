namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    /// <summary>
    /// A command to send to the device.
    /// </summary>
    public struct PeldeTixDeviceCommand
    {
        #region Constructor

        /// <summary>
        /// The value is sent as a single byte.
        /// </summary>
        public PeldeTixDeviceCommand(PeldeTixDeviceCommandType type, byte value)
        {
            Type = type;
            Value = value;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the type of command.
        /// </summary>
        public PeldeTixDeviceCommandType Type { get; private set; }

        /// <summary>
        /// Gets the command value which should be sent to the device.
        /// </summary>
        public byte Value { get; private set; }

        #endregion
    }
}
