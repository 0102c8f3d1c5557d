/*
 * Single-bit flags held in an sbyte; every combination is at most 0x3F, which stays inside the
 * signed byte's positive range.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.CoreBody
{
    [Flags]
    public enum CoreBodyMeasurementFlags: sbyte
    {
        None = 0x00,
        HasSkinTemp = 0x01,
        HasCoreReserved = 0x02,
        HasQuality = 0x04, 
        TemperatureUnits = 0x08,
        HasHR = 0x10,
        HasHSI = 0x20
    }
}
