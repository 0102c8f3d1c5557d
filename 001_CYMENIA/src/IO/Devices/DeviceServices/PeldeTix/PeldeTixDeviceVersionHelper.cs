using CYMENIA.Common.Data;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    /// <summary>
    /// Reads the protocol version from the model number the analyzer reports ("major.minor.patch")
    /// and says which features a version offers. Versions are ordered, so each feature starts at
    /// one version and stays in all later ones.
    /// </summary>
    public static class PeldeTixDeviceVersionHelper
    {
        /// <summary>
        /// "0.18.x" is the second beta, any other "0.x" is Unknown, "1.x" picks its minor version
        /// (1.1 counts as 1.0, 1.6.1 and 1.6.2 have their own versions, later 1.x as 1.6.2) and
        /// "2.x" or later is 2.0. A missing or malformed model number gives Unknown.
        /// </summary>
        public static PeldeTixDeviceVersion FromModelNumber(string modelNumber)
        {
            var parts = (modelNumber ?? "").Trim().Split('.');
            if (parts.Length != 3
                || !int.TryParse(parts[0], out var major)
                || !int.TryParse(parts[1], out var minor)
                || !int.TryParse(parts[2], out var patch))
            {
                return PeldeTixDeviceVersion.Unknown;
            }

            if (major == 0)
            {
                return minor == 18 ? PeldeTixDeviceVersion.BetaV2 : PeldeTixDeviceVersion.Unknown;
            }

            if (major >= 2)
            {
                return PeldeTixDeviceVersion.V2_0;
            }

            switch (minor)
            {
                case 0:
                case 1: return PeldeTixDeviceVersion.V1_0;
                case 2: return PeldeTixDeviceVersion.V1_2;
                case 3: return PeldeTixDeviceVersion.V1_3;
                case 4: return PeldeTixDeviceVersion.V1_4;
                case 5: return PeldeTixDeviceVersion.V1_5;
                case 6:
                    return patch >= 2 ? PeldeTixDeviceVersion.V1_6_2
                        : patch == 1 ? PeldeTixDeviceVersion.V1_6_1
                        : PeldeTixDeviceVersion.V1_6;
                default: return PeldeTixDeviceVersion.V1_6_2;
            }
        }

        /// <summary>
        /// Protocol 1.3 and later have a parser; older firmware is decoded by the handler itself.
        /// </summary>
        public static bool HasParser(PeldeTixDeviceVersion version) => version >= PeldeTixDeviceVersion.V1_3;

        public static bool SupportsAmbientGasCalibration(PeldeTixDeviceVersion version) => version >= PeldeTixDeviceVersion.V1_2;

        /// <summary>
        /// From 2.0 the analyzer calibrates against ambient air by itself.
        /// </summary>
        public static bool SupportsAutomaticAmbientGasCalibration(PeldeTixDeviceVersion version) => version >= PeldeTixDeviceVersion.V2_0;

        public static bool SupportsFlowCalibration(PeldeTixDeviceVersion version) => version >= PeldeTixDeviceVersion.V1_5;

        public static bool SupportsMemfaultReporting(PeldeTixDeviceVersion version) => version >= PeldeTixDeviceVersion.V1_6;

        public static bool SupportsGasTankCalibration(PeldeTixDeviceVersion version) => version >= PeldeTixDeviceVersion.V2_0;

        public static bool SupportsReportingMode(PeldeTixDeviceVersion version) => version >= PeldeTixDeviceVersion.V2_0;

        public static bool SupportsCO2(PeldeTixDeviceVersion version) => version >= PeldeTixDeviceVersion.V2_0;
    }
}
