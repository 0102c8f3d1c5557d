/*
 * Immutable record of device-information strings with a caller-supplied validity flag and an
 * identity hash built from four identity fields.
 */
using System;
using System.Text;

namespace CYMENIA.IO.Devices
{
    public class DeviceInformationRecord
    {
        public DeviceInformationRecord(string systemId, string modelNumber, string serialNumber, string manufactureName, bool valid,
            string firmwareRevision = "", string hardwareRevision = "", string softwareRevision = "")
        {
            // Nulls become empty strings, so no string property is ever null.
            this.SystemID = systemId ?? "";
            this.ModelNumber = modelNumber ?? "";
            this.SerialNumber = serialNumber ?? "";
            this.ManufacturerName = manufactureName ?? "";
            // Validity comes from the caller and is not derived from the fields.
            this.IsValid = valid;
            this.FirmwareRevision = firmwareRevision ?? "";
            this.HardwareRevision = hardwareRevision ?? "";
            this.SoftwareRevision = softwareRevision ?? "";

            // The four identity fields are joined with hyphens, encoded as UTF-8 and
            // Base64-encoded; for example SystemID A1, model M2, serial S3 and manufacturer X give
            // A1-M2-S3-X, which becomes QTEtTTItUzMtWA==.
            this.ValueHash = Convert.ToBase64String(Encoding.UTF8.GetBytes(this.SystemID + "-" + this.ModelNumber + "-" + this.SerialNumber + "-" + this.ManufacturerName));
        }

        public string SystemID { get; }
        public string ModelNumber { get; }
        public string SerialNumber { get; }
        public string ManufacturerName { get; }

        /// <summary>
        /// Revision strings; not part of ValueHash, so they do not change the device's identity.
        /// </summary>
        public string FirmwareRevision { get; }
        public string HardwareRevision { get; }
        public string SoftwareRevision { get; }
        
        public string ValueHash { get; }

        public bool IsValid { get; }
        /// <summary>
        /// True when SystemID or SerialNumber has non-whitespace text; model number and
        /// manufacturer alone never make the hash unique.
        /// </summary>
        public bool IsUniqueHash { get { return !string.IsNullOrWhiteSpace(this.SystemID) || !string.IsNullOrWhiteSpace(this.SerialNumber);  } }

        public override string ToString()
        {
            return ValueHash;
        }
    }
}
