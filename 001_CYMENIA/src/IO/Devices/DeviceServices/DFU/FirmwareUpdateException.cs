using System;

namespace CYMENIA.IO.Devices.DeviceServices.DFU
{
    /// <summary>
    /// An exception thrown when the update error should be displayed to the user as well,
    /// e.g. invalid file selected, not compatible firmware etc.
    /// </summary>
    public class FirmwareUpdateException : Exception
    {
        /// <summary>
        /// Base type for update errors; the message is passed through unchanged.
        /// </summary>
        public FirmwareUpdateException(string message) : base(message)
        {
        }
    }
}
