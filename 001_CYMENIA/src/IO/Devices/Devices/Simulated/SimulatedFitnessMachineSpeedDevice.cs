/*
 * Builds the speed variant of the simulated fitness machine under its own name and identifier. It
 * registers one speed handler bound to itself before the base handler setup runs.
 */
using System;
using CYMENIA.Data;
using CYMENIA.IO.Devices.DeviceServices;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
    public class SimulatedFitnessMachineSpeedDevice : SimulatedDevice
    {
        public SimulatedFitnessMachineSpeedDevice(DeviceSettingsManager deviceSettings) : base("Simulated Fitness Machine (Speed)", FixedIdentifier, deviceSettings)
        {
        }

        protected override void OnAddServiceHandlers()
        {
            var handler = new SimulatedFitnessMachineSpeedHandler(this);

            AddServiceHandler(handler);

            base.OnAddServiceHandlers();
        }

        /// <summary>
        /// Differs from the plain fitness machine's identifier, so the two simulated machines can
        /// be told apart.
        /// </summary>
        public static readonly Guid FixedIdentifier = new Guid("51480a3c-3543-4ec1-FBCE-62abbfb632a4");
    }
}
