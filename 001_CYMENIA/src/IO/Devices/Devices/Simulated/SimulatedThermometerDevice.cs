/*
 * Builds a simulated thermometer with one temperature handler fed by a random source configured
 * with 28 and 35.
 */
using System;
using CYMENIA.Data;
using CYMENIA.IO.Devices.DeviceServices;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
    /// <summary>
    /// With no access modifier, the class is internal and can only be created within its own
    /// assembly.
    /// </summary>
    class SimulatedThermometerDevice : SimulatedDevice
    {
        public SimulatedThermometerDevice(DeviceSettingsManager deviceSettings) : base("Simulated Thermometer", FixedIdentifier, deviceSettings)
        {
        }

        protected override void OnAddServiceHandlers()
        {
            // Unlike the Moxy, power and Train.Red devices, MultipleMeasurementChannels is left
            // unset here, so it keeps the handler's default.
            var handler = new SimulatedServiceHandler("Temperature", new[] { CYMENIA.Common.Data.MeasurementType.Temperature }, this);
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(CYMENIA.Common.Data.MeasurementType.Temperature, 28, 35));
            AddServiceHandler(handler);

            base.OnAddServiceHandlers();
        }

        public static readonly Guid FixedIdentifier = new Guid("51480abc-c287-4ec1-FFFF-62abbfb632a4");

    }
}
