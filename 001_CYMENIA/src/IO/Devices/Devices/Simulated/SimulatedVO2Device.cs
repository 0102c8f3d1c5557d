using System;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.IO.Devices.DeviceServices;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
    /// <summary>
    /// Simulated breathing-gas analyser; the identifier comes from the caller so more than one
    /// instance can exist.
    /// </summary>
    class SimulatedVO2Device : SimulatedDevice
    {
        public SimulatedVO2Device(DeviceSettingsManager deviceSettings, Guid uuid) : base("Simulated VO2 Device", uuid, deviceSettings)
        {
        }

        protected override void OnAddServiceHandlers()
        {
            // The specialised handler is created first, and every source is added before the
            // handler is registered.
            var handler = new SimulatedVO2ServiceHandler(this, this);

            // Each range is a lower and upper bound for random values, e.g. ventilation between 70
            // and 85.
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.MinuteVentilation, 70, 85));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.O2Consumption, 60, 90));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.CO2Production, 60, 90));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.EndTidalO2, 15, 18));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.EndTidalCO2, 15, 18));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.O2Ventilatory, 60, 90));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.CO2Ventilatory, 60, 90));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.RespRate, 60, 90));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.TidalVolume, 60, 90));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.BTPS, 60, 90));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.STPD, 60, 90));
            // External temperature uses a much narrower range, from 1 to 5, than the gas readings.
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.ExternalTemp, 1, 5));

            AddServiceHandler(handler);
            base.OnAddServiceHandlers();
        }
        /// <summary>
        /// Two fixed identifiers allow two simulated analysers with stable identities.
        /// </summary>
        public static readonly Guid FixedIdentifier = new Guid("51480a3c-cAAA-4ec1-FFFF-62abbfb632a4");
        public static readonly Guid FixedIdentifier2 = new Guid("51480a3c-cAAA-4ec1-FFFF-62abbfb632ae");
    }
}
