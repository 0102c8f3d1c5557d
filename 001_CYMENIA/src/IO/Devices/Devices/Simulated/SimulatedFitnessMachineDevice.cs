/*
 * Builds a simulated fitness machine device under a fixed name and identifier. When asked for its
 * service handlers, it registers one fitness machine handler bound to itself and then defers to
 * the base implementation.
 */
using System;
using CYMENIA.Data;
using CYMENIA.IO.Devices.DeviceServices;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
    public class SimulatedFitnessMachineDevice : SimulatedDevice
    {
        public SimulatedFitnessMachineDevice(DeviceSettingsManager deviceSettings) : base("Simulated Fitness Machine", FixedIdentifier, deviceSettings)
        {
        }

        protected override void OnAddServiceHandlers()
        {
            // The device passes itself as the owning device.
            var handler = new SimulatedFitnessMachineHandler(this);

            AddServiceHandler(handler);

            base.OnAddServiceHandlers();
        }

        /// <summary>
        /// Static, so every instance passes the same identity to the base constructor.
        /// </summary>
        public static readonly Guid FixedIdentifier = new Guid("51480a3c-c287-4ec1-FACE-62abbfb632a4");
    }
}
