/*
 * Builds an internal simulated VO2 device whose identifier is chosen by the caller. Its single VO2
 * handler receives ten random measurement sources, covering ventilation, gas exchange, expired
 * fractions, equivalents, breathing rate, tidal volume and flow sensor temperature. The handler is
 * registered only after all of its sources are attached.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.IO.Devices.DeviceServices;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
    class SimulatedVO2Device : SimulatedDevice
    {
        /// <summary>
        /// Unlike most of these simulated devices, the identifier comes from a constructor argument
        /// rather than the class's own constant, so two instances can exist with different
        /// identities.
        /// </summary>
        public SimulatedVO2Device(DeviceSettingsManager deviceSettings, Guid uuid) : base("Simulated VO2 Device", uuid, deviceSettings)
        {
        }

        protected override void OnAddServiceHandlers()
        {
            var handler = new SimulatedVO2ServiceHandler(this);

            // Most gas readings share 60 and 90, while ventilation uses 70 and 85 and both expired
            // fractions use 15 and 18.
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.Ventilation, 70, 85));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.OxygenConsumption, 60, 90));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.CarbonDioxideProduction, 60, 90));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.FractionOfExpiredOxygen, 15, 18));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.FractionOfExpiredCO2, 15, 18));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.EqO2, 60, 90));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.EqCO2, 60, 90));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.RespiratoryFrequency, 60, 90));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.TidalVolume, 60, 90));
            // Device temperature uses a much narrower range, from 1 to 5, than the gas readings.
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.FlowSensorTemp, 1, 5));

            AddServiceHandler(handler);
            base.OnAddServiceHandlers();
        }
        /// <summary>
        /// Two preset identifiers that differ only in their last character; neither is used inside
        /// this class.
        /// </summary>
        public static readonly Guid FixedIdentifier = new Guid("51480a3c-cAAA-4ec1-FFFF-62abbfb632a4");
        public static readonly Guid FixedIdentifier2 = new Guid("51480a3c-cAAA-4ec1-FFFF-62abbfb632ae");
    }
}
