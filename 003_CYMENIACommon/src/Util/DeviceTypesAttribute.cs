using System;
using CYMENIA.Common.Data;

namespace CYMENIA.Common.Util
{
    /// <summary>
    /// The device types that provide a MeasurementType member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DeviceTypesAttribute : Attribute
    {
        public DeviceTypesAttribute(params DeviceType[] deviceTypes)
        {
            DeviceTypes = deviceTypes;
        }

        public DeviceType[] DeviceTypes { get; }
    }
}
