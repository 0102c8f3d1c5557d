/*
 * A single flag bit, TemperatureUnits, held in a signed byte.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.HealthThermometer
{
    [Flags]
    public enum HealthThermometerMeasurementFlags : sbyte
    {
        None                = 0x00,
        TemperatureUnits    = 0x01
    }
}
