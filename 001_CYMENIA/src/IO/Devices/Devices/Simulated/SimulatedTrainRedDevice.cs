/*
 * Builds a simulated Train.Red device with one handler that declares cycling power and
 * inclination, each fed by a random source, with multiple measurement channels enabled.
 */
using System;
using CYMENIA.Data;
using CYMENIA.IO.Devices.DeviceServices;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
    public class SimulatedTrainRedDevice : SimulatedDevice
    {
        public SimulatedTrainRedDevice(DeviceSettingsManager deviceSettings) : base("Simulated Train.Red ", FixedIdentifier, deviceSettings)
        {
        }

        protected override void OnAddServiceHandlers()
        {
            var handler = new SimulatedServiceHandler("Train.Red", new[]
                {CYMENIA.Common.Data.MeasurementType.CyclingPower, CYMENIA.Common.Data.MeasurementType.Inclination}, this);
            handler.AddMeasurementSource(
                new RandomSimulatedMeasurementSource(CYMENIA.Common.Data.MeasurementType.CyclingPower, 50, 96));
            // Inclination is configured with -20 and 20, the only source in these devices given a
            // negative number.
            handler.AddMeasurementSource(
                new RandomSimulatedMeasurementSource(CYMENIA.Common.Data.MeasurementType.Inclination, -20, 20));
            handler.MultipleMeasurementChannels = true;
            // Registration follows all configuration, so the device receives a complete handler,
            // and the base call then runs last.
            AddServiceHandler(handler);

            base.OnAddServiceHandlers();
        }

        public static readonly Guid FixedIdentifier = new Guid("51480a3c-AABA-4ec1-BCCB-62abbfb632a4");
    }
}
