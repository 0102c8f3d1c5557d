/*
 * Bluetooth device for a fitness machine that speaks either FE-C or the standard fitness machine
 * protocol, fixed at construction. The protocol decides which single service UUID is reported as
 * supported. TargetPower and TargetSpeed are read through whichever registered handler implements
 * IFitnessMachineHandler.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;

namespace CYMENIA.IO.Devices.Devices
{
    public class FitnessMachineBluetoothDevice : BluetoothDevice
    {
        private readonly FitnessMachineProtocol _protocol;

        public FitnessMachineBluetoothDevice(IBluetoothPeripheral peripheral, DeviceSettingsManager deviceSettings, FitnessMachineProtocol protocol)
            : base(peripheral, deviceSettings)
        {
            _protocol = protocol;
        }

        public FitnessMachineProtocol FitnessMachineProtocol
        {
            get
            {
                return _protocol;
            }
        }

        /// <summary>
        /// Returns NaN when no fitness machine handler is registered, the same value the FE-C
        /// handler gives when no target has been stored.
        /// </summary>
        public float TargetPower
        {
            get
            {
                var trainerHandler = this.FindTrainerHandler();
                if (trainerHandler == null)
                    return float.NaN;

                return trainerHandler.TargetPower;
            }
        }


        public float TargetSpeed
        {
            get
            {
                var trainerHandler = this.FindTrainerHandler();
                if (trainerHandler == null)
                    return float.NaN;

                return trainerHandler.TargetSpeed;
            }
        }

        public IFitnessMachineHandler FindTrainerHandler()
        {
            return GetServiceHandler<IFitnessMachineHandler>();
        }

        /// <summary>
        /// FEC maps to the FE-C service type, and every other protocol value falls back to the
        /// fitness machine service.
        /// </summary>
        protected override IEnumerable<Guid> GetSupportedServiceUUID()
        {
            if (_protocol == FitnessMachineProtocol.FEC) {
                return new Guid[] { BluetoothHelper.GetBluetoothUniveralUniqueIdentifier(BluetoothServiceType.Trax_FE_C) };
            }

            return new Guid[] { BluetoothHelper.GetBluetoothUniveralUniqueIdentifier(BluetoothServiceType.FitnessMachine) };
        }        
    }
}
