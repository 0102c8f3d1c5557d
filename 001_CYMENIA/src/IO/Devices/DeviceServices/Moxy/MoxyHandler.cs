/*
 * Turns muscle oxygen notifications into measurements. Each packet is parsed by
 * MoxyMeasurementData and checked with MoxyMeasurementHelper. If both values pass, they are raised
 * as one batch holding SmO2 and THb; otherwise nothing is raised. Packets are ignored once the
 * handler is disposed or disabled.
 */
namespace CYMENIA.IO.Devices.DeviceServices.Moxy
{
    using System;
    using CYMENIA.Common;
    using CYMENIA.Common.Data;
    using CYMENIA.IO.Bluetooth;
    using CYMENIA.Util;
    using CYMENIA.Common.Diagnostics;

    public class MoxyHandler : BaseBluetoothHandler<MoxySettings>
    {
        public MoxyHandler(IBluetoothDevice device, IBluetoothService serviceInstance)
            : base("Moxy", device, serviceInstance, false, BluetoothCharacteristicType.SmO2Measurement)
        {
        }

        public override MeasurementType[] MeasurementTypes
        {
            get
            {
                return new MeasurementType[]
                {
                    MeasurementType.SmO2,
                    MeasurementType.THb
                };
            }
        }

        /// <summary>
        /// Returns true, as each packet carries two measurement types in one batch.
        /// </summary>
        public override bool SupportsMultipleMeasurementChannels
        {
            get { return true; }
        }

        protected override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data)
        {
            if (this.IsDisposed || !this.Enabled)
                return;

            if (dataType == BluetoothCharacteristicType.SmO2Measurement)
            {
                MoxyMeasurementData measurement = MoxyMeasurementData.Parse(data);
                // The saturation percentage feeds SmO2, and the total haemoglobin
                // concentration feeds THb.
                float muscleO2 = measurement.CurrentSaturatedHemoglobinPercentage;
                float totalHemoglobin = measurement.TotalHemoglobinConcentration;
                // The packet is dropped whole if either value is out of range, so SmO2 and THb
                // always arrive together in one batch.
                if (MoxyMeasurementHelper.IsValidMeasurement(muscleO2, totalHemoglobin) == false)
                    return;

                // CreateMeasurementBatch receives a zero TimeSpan. SmO2 goes in first and THb
                // second, before the single raise.
                MeasurementValueBatch timestampedMeasurements = this.CreateMeasurementBatch(new TimeSpan());
                timestampedMeasurements.Add(MeasurementType.SmO2, muscleO2);
                timestampedMeasurements.Add(MeasurementType.THb, totalHemoglobin);

                this.RaiseMeasurementReceived(timestampedMeasurements);
            }
        }
    }
}
