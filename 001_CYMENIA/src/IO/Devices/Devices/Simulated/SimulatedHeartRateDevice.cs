/*
 * A simulated device with one heart-rate handler that emits a random value between 60 and 90 each
 * tick, under an identifier shared by every instance.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Data;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
	public class SimulatedHeartRateDevice : SimulatedDevice
	{
		public static readonly Guid FixedIdentifier = new Guid("51480a3c-c287-4ec1-FFFF-62abbfb632a4");

		public SimulatedHeartRateDevice( DeviceSettingsManager deviceSettings) 
            : base( "Simulated Heart Rate", FixedIdentifier, deviceSettings)
		{

		}

        protected override void OnAddServiceHandlers()
        {
            // The handler declares only HeartRate, matching the single source added to it.
            var handler = new SimulatedServiceHandler("Heart Rate", new MeasurementType[] { MeasurementType.HeartRate }, this);
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.HeartRate, 60, 90));
            AddServiceHandler(handler);

            base.OnAddServiceHandlers();
        }
    }
}
