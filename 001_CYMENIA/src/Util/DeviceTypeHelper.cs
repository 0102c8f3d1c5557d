using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.IO.Devices;

namespace CYMENIA.Util
{
    /// <summary>
    /// The kind of a device, read from the measurements it supplies: the first one that belongs
    /// to a known device type decides; a device with none is Unknown.
    /// </summary>
    public static class DeviceTypeHelper
    {
        public static DeviceType GetDeviceType(this IDevice device)
        {
            return device.MeasurementTypes
                .Select(x => x.Type.DeviceType())
                .FirstOrDefault(x => x != DeviceType.Unknown);
        }
    }
}
