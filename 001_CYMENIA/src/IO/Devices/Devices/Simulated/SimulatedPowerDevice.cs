/*
 * Builds a simulated device whose only handler, called "Power", declares and feeds a single speed
 * measurement from a random source, with multiple measurement channels enabled.
 */
using System;
using CYMENIA.Data;
using CYMENIA.IO.Devices.DeviceServices;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
    public class SimulatedPowerDevice : SimulatedDevice
    {
        public SimulatedPowerDevice(DeviceSettingsManager deviceSettings) : base("Simulated Power", FixedIdentifier, deviceSettings)
        {
        }

        protected override void OnAddServiceHandlers()
        {
            // The declared type list holds only Speed, matching the one source added below.
            var handler = new SimulatedServiceHandler("Power", new[] { CYMENIA.Common.Data.MeasurementType.Speed }, this);
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(CYMENIA.Common.Data.MeasurementType.Speed, 25, 35));
            handler.MultipleMeasurementChannels = true;
            AddServiceHandler(handler);

            base.OnAddServiceHandlers();
        }

        public static readonly Guid FixedIdentifier = new Guid("509020b8-7b81-49b7-8a6b-6cac22f43366");
    }
}
