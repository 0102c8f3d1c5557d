/*
 * Keeps a device's identifying strings as an immutable value for a session. CreateFrom reads them
 * from a live device, and equality compares all seven stored strings.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.IO.Devices;

namespace CYMENIA.Data.Model
{
    /// <summary>
    /// What a session keeps of a device it used; Identifier is the device information's
    /// ValueHash.
    /// </summary>
    public class DeviceMeta : IDeviceInfo, IEquatable<DeviceMeta>
    {
        public DeviceMeta(string identifier, string displayName, string systemID, string modelNumber, string serialNumber,
            string manufacturerName, string userDescription)
        {
            Identifier = identifier;
            DisplayName = displayName;
            SystemID = systemID;
            ModelNumber = modelNumber;
            SerialNumber = serialNumber;
            ManufacturerName = manufacturerName;
            UserDescription = userDescription;
        }

        /// <summary>
        /// The device's Information supplies the identifier (its ValueHash) and the hardware
        /// fields, while the display name comes from the device itself. The user description comes
        /// from its UserDeviceSettings, or is empty when it has none.
        /// </summary>
        public static DeviceMeta CreateFrom(IDevice device)
        {
            var info = device.Information;
            return new DeviceMeta(info.ValueHash, device.DisplayName, info.SystemID, info.ModelNumber, info.SerialNumber,
                info.ManufacturerName, device.GetSettings<UserDeviceSettings>()?.UserDescription ?? string.Empty);
        }

        public string Identifier { get; }
        public string DisplayName { get; }
        public string SystemID { get; }
        public string ModelNumber { get; }
        public string SerialNumber { get; }
        public string ManufacturerName { get; }
        /// <summary>
        /// Extra is always empty and takes no part in equality.
        /// </summary>
        public string Extra => string.Empty;
        public string UserDescription { get; }

        /// <summary>
        /// A null other gives false; the strings are compared with ordinal ==, so null matches only
        /// null.
        /// </summary>
        public bool Equals(DeviceMeta other) =>
            other != null && Identifier == other.Identifier && DisplayName == other.DisplayName && SystemID == other.SystemID &&
            ModelNumber == other.ModelNumber && SerialNumber == other.SerialNumber && ManufacturerName == other.ManufacturerName &&
            UserDescription == other.UserDescription;

        public override bool Equals(object obj) => Equals(obj as DeviceMeta);

        /// <summary>
        /// Only three of the compared fields are hashed, so equal objects always hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Identifier, DisplayName, SerialNumber);
    }
}
