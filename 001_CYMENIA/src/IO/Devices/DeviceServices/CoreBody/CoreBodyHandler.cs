/*
 * Turns notifications from a core body temperature characteristic into measurement batches. Each
 * payload is decoded by CoreBodyMeasurementData.Parse. The handler then adds body temperature,
 * skin temperature, heat strain index and the extra core value to one batch, guided by the packet
 * flags and zero checks, and raises it. Notifications are ignored once the handler is disposed or
 * disabled.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;

namespace CYMENIA.IO.Devices.DeviceServices.CoreBody
{
    /// <summary>
    /// Passes the core body temperature characteristic to the base handler as its only
    /// characteristic type, with the empty CoreBodySettings as its settings type.
    /// </summary>
    public class CoreBodyHandler : BaseBluetoothHandler<CoreBodySettings>
    {
        public CoreBodyHandler(IBluetoothDevice device, IBluetoothService serviceInstance)
            : base("CORE Body Thermometer", device, serviceInstance, false, new BluetoothCharacteristicType[]
            {
                BluetoothCharacteristicType.CoreBodyTemperature
            })
        {
        }

        /// <summary>
        /// A new array is built on each read, so callers cannot change the handler's list. It names
        /// all four types, even though a given batch may carry fewer.
        /// </summary>
        public override MeasurementType[] MeasurementTypes
        {
            get
            {
                return new MeasurementType[]
                {
                    MeasurementType.BodyTemperature,
                    MeasurementType.SkinTemperature,
                    MeasurementType.CoreData,
                    MeasurementType.CoreHSI
                };
            }
        }

        public override bool SupportsMultipleMeasurementChannels => true;

        protected override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data) {
            if (this.IsDisposed || !this.Enabled)
                return;

            switch (dataType)
            {
                case BluetoothCharacteristicType.CoreBodyTemperature:
                    {
                        var measuremnt = CoreBodyMeasurementData.Parse(data);

                        var batch = CreateMeasurementBatch();

                        // A zero body temperature means the parser had no usable reading. It maps
                        // raw 0 and 0x7FFF to 0, and 0 also remains after a parse failure. So the
                        // value is left out rather than recorded as 0 °C.
                        if (!MathUtil.FloatEquals(measuremnt.BodyTemperature,0)) {
                            batch.Add(MeasurementType.BodyTemperature, measuremnt.BodyTemperature);
                        }

                        if (measuremnt.Flags.HasFlag(CoreBodyMeasurementFlags.HasSkinTemp)) {
                            if (!MathUtil.FloatEquals(measuremnt.SkinTemperature, 0)) {
                                batch.Add(MeasurementType.SkinTemperature, measuremnt.SkinTemperature);
                            }
                        }

                        // Unlike the temperatures, HSI is added whenever its flag is set, even
                        // when its value is 0.
                        if (measuremnt.Flags.HasFlag(CoreBodyMeasurementFlags.HasHSI)) {
                            batch.Add(MeasurementType.CoreHSI, measuremnt.CoreHSI);
                        }

                        // CoreData is added only when some other value is already in the batch, so
                        // a packet carrying just this value adds nothing to the batch.
                        if (measuremnt.Flags.HasFlag(CoreBodyMeasurementFlags.HasCoreReserved) && !batch.IsEmpty) {                            
                            batch.Add(MeasurementType.CoreData, measuremnt.CoreData);
                        }

                        // Unlike the FE-C handler, this raises the batch even when nothing was
                        // added to it.
                        RaiseMeasurementReceived(batch);
                    }
                    break;
            }
        }
    }
}
