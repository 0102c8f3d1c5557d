/*
 * A simulated device whose single handler declares speed and cadence and holds two random sources,
 * so each tick raises a speed between 5 and 25 and a cadence between 30 and 60.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Data;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
	public class SimulatedSpeedCadenceDevice : SimulatedDevice
	{
		public static readonly Guid FixedIdentifier = new Guid("51480a3c-c287-4ec1-BBBB-62abbfb632a4");

		public SimulatedSpeedCadenceDevice(DeviceSettingsManager deviceSettings) 
            : base( "Simulated Speed\\Cadence Rate", FixedIdentifier, deviceSettings)
        {
        }

        protected override void OnAddServiceHandlers()
        {
            // Both types share one handler and one timer, so they start and stop recording
            // together.
            var handler = new SimulatedServiceHandler("Speed Cadence", new MeasurementType[] { MeasurementType.Speed, MeasurementType.Cadence }, this);
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.Speed, 5, 25));
            handler.AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.Cadence, 30, 60));
            AddServiceHandler(handler);

            base.OnAddServiceHandlers();
        }
    }
}
