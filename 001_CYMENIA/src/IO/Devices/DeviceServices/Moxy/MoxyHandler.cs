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
                    MeasurementType.MuscleO2,
                    MeasurementType.StO2
                };
            }
        }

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
                // The saturation percentage feeds MuscleO2, and the total haemoglobin
                // concentration feeds StO2.
                float muscleO2 = measurement.CurrentSaturatedHemoglobinPercentage;
                float stO2 = measurement.TotalHemoglobinConcentration;
                // The packet is dropped whole if either value is out of range, so MuscleO2 and
                // StO2 always arrive together in one batch.
                if (MoxyMeasurementHelper.IsValidMeasurement(muscleO2, stO2) == false)
                    return;

                MeasurementValueBatch timestampedMeasurements = this.CreateMeasurementBatch(new TimeSpan());
                timestampedMeasurements.Add(MeasurementType.MuscleO2, muscleO2);
                timestampedMeasurements.Add(MeasurementType.StO2, stO2);

                this.RaiseMeasurementReceived(timestampedMeasurements);
            }
        }
    }
}
