/*
 * Builds a numbered simulated Moxy device whose single handler declares SmO2 and THb, each fed by
 * a random source, with multiple measurement channels enabled. The caller supplies both the index
 * used in the display name and the identifier.
 */
using System;
using CYMENIA.Data;
using CYMENIA.IO.Devices.DeviceServices;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
    public class SimulatedMoxyDevice : SimulatedDevice
    {
        /// <summary>
        /// The index only shapes the name, for example i = 3 gives "Simulated Moxy 3"; the identity
        /// comes from id alone.
        /// </summary>
        public SimulatedMoxyDevice(DeviceSettingsManager deviceSettings, int i, Guid id) : base($"Simulated Moxy {i}", id, deviceSettings)
        {
        }

        protected override void OnAddServiceHandlers()
        {
            var handler = new SimulatedServiceHandler("Moxy", new[] { CYMENIA.Common.Data.MeasurementType.SmO2, CYMENIA.Common.Data.MeasurementType.THb }, this);
            handler.AddMeasurementSource(  new RandomSimulatedMeasurementSource(CYMENIA.Common.Data.MeasurementType.SmO2, 80, 96));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(CYMENIA.Common.Data.MeasurementType.THb, 15, 20));
            // Set before AddServiceHandler, so the handler is fully configured when the device
            // takes it.
            handler.MultipleMeasurementChannels = true;
            AddServiceHandler(handler);

            base.OnAddServiceHandlers();
        }

        /// <summary>
        /// Seven preset identifiers that differ only in their second group; none is used inside
        /// this class, since the constructor takes its id as an argument.
        /// </summary>
        public static readonly Guid FixedIdentifier = new Guid("51480a3c-AAAA-4ec1-BBBB-62abbfb632a4");
        public static readonly Guid FixedIdentifier2 = new Guid("51480a3c-AAAB-4ec1-BBBB-62abbfb632a4");
        public static readonly Guid FixedIdentifier3 = new Guid("51480a3c-AAAC-4ec1-BBBB-62abbfb632a4");
        public static readonly Guid FixedIdentifier4 = new Guid("51480a3c-AAAD-4ec1-BBBB-62abbfb632a4");
        public static readonly Guid FixedIdentifier5 = new Guid("51480a3c-AAAE-4ec1-BBBB-62abbfb632a4");
        public static readonly Guid FixedIdentifier6 = new Guid("51480a3c-AAAF-4ec1-BBBB-62abbfb632a4");
        public static readonly Guid FixedIdentifier7 = new Guid("51480a3c-AABA-4ec1-BBBB-62abbfb632a4");
    }
}
