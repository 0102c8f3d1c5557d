/*
 * Builds, once in the static constructor, a table of which measurement types each device type
 * supports. The table is read from the DeviceTypesAttribute on every MeasurementType member except
 * None. The class also offers lookups, screen ordering and display names for device types.
 * DeviceTypes lists each device type in the order it first appears. MeasurementDataTypes lists the
 * measurement types in the value order that Enum.GetValues returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CYMENIA.Common.Data;
using CYMENIA.Common.Util;

namespace CYMENIA.IO
{
    public static class IOHelper
    {
        /// <summary>
        /// Per device type, each supported measurement type maps to its position among that
        /// device's types, counted in enum order from 0.
        /// </summary>
        private static readonly Dictionary<DeviceType, Dictionary<MeasurementType, int>> _deviceMeasurementDataTypesByDeviceType =
                    new Dictionary<DeviceType, Dictionary<MeasurementType, int>>();

        public static IList<DeviceType> DeviceTypes { get; } = new List<DeviceType>();
        public static IList<MeasurementType> MeasurementDataTypes { get; } = new List<MeasurementType>();

        static IOHelper()
        {
            var measurementTypeType = typeof(MeasurementType);
            measurementTypeType.GetTypeInfo();
            var types = Enum.GetValues(measurementTypeType).OfType<MeasurementType>().Where(x => x != MeasurementType.None);
            foreach (var measurementDataType in types)
            {
                var deviceTypes = GetDeviceTypeForMeasurementType(measurementDataType);
                foreach (var deviceType in deviceTypes)
                {
                    Dictionary<MeasurementType, int> measurementTypesLookup;
                    if (!_deviceMeasurementDataTypesByDeviceType.TryGetValue(deviceType, out measurementTypesLookup))
                    {
                        measurementTypesLookup = new Dictionary<MeasurementType, int>();
                        _deviceMeasurementDataTypesByDeviceType.Add(deviceType, measurementTypesLookup);
                        DeviceTypes.Add(deviceType);
                    }

                    // The index is the count before adding, so a device's first type gets 0 and
                    // the next gets 1. A device type named twice in one attribute makes Add throw
                    // on the duplicate key.
                    measurementTypesLookup.Add(measurementDataType, measurementTypesLookup.Count);
                }
                MeasurementDataTypes.Add(measurementDataType);
            }
        }

        /// <summary>
        /// Each MeasurementType member must carry DeviceTypesAttribute. Without it, attr is null
        /// and reading DeviceTypes throws, which during the static constructor leaves IOHelper
        /// unusable.
        /// </summary>
        public static IEnumerable<DeviceType> GetDeviceTypeForMeasurementType(MeasurementType measurementDataType)
        {
            var attr = typeof(MeasurementType)
                .GetTypeInfo()
                .GetDeclaredField(measurementDataType.ToString())
                .GetCustomAttribute<DeviceTypesAttribute>();
            return attr.DeviceTypes;
        }

        public static IEnumerable<MeasurementType> GetDeviceMeasurementTypes(this DeviceType deviceType)
        {
            Dictionary<MeasurementType, int> deviceTypes;
            // A device type that no measurement type names gives null rather than an empty
            // sequence.
            if (!_deviceMeasurementDataTypesByDeviceType.TryGetValue(deviceType, out deviceTypes))
            {
                return null;
            }
            return deviceTypes.Keys;
        }

        /// <summary>
        /// The order device types are listed in on screen: the analyzer first, then the sensors
        /// most often paired with it. Types not listed follow in their enum order.
        /// </summary>
        private static readonly DeviceType[] UiOrder =
        {
            DeviceType.PeldeTixUnit,
            DeviceType.HeartRateMonitor,
            DeviceType.CyclingPowerUnit,
            DeviceType.SpeedCadenceUnit,
            DeviceType.FitnessMachine,
            DeviceType.MoxyUnit,
            DeviceType.Sportamon,
            DeviceType.PulseOximeter,
            DeviceType.ThermometerUnit,
            DeviceType.COREBody,
            DeviceType.GeoLocation
        };

        /// <summary>
        /// Sorts the list in place into UiOrder.
        /// </summary>
        public static void ReorderByUiIndex(List<DeviceType> deviceTypes)
        {
            // Listed types get their position in UiOrder, and others get UiOrder.Length plus their
            // enum value. With 11 listed types, an unlisted one with value 3 gets 14 and sorts
            // after all listed ones, and unlisted types keep enum order among themselves.
            int Index(DeviceType type)
            {
                var i = Array.IndexOf(UiOrder, type);
                return i >= 0 ? i : UiOrder.Length + (int)type;
            }

            // Sorts the caller's list itself. Equal types compare equal, so their relative order
            // does not matter.
            deviceTypes.Sort((a, b) => Index(a).CompareTo(Index(b)));
        }

        public static string FriendlyName(this DeviceType type)
        {
            switch (type)
            {
                case DeviceType.PeldeTixUnit:
                    return "VM Pro";
                case DeviceType.PeldeTixDeviceFirmwareUpdate:
                    return "VM Pro Firmware Update";
                case DeviceType.HeartRateMonitor:
                    return "Heart Rate Monitor";
                case DeviceType.SpeedCadenceUnit:
                    return "Speed Cadence";
                case DeviceType.CyclingPowerUnit:
                    return "Cycling Power";
                case DeviceType.MoxyUnit:
                    return "Muscle Oxygenation";
                case DeviceType.PulseOximeter:
                    return "Pulse Oximeter";
                // Types without a listed name fall back to their enum member name.
                default:
                    return type.ToString();
            }
        }
    }
}
