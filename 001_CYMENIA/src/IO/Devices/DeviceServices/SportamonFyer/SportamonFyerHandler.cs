/*
 * Reads muscle-oxygen data from a Sportamon Fyer sensor. Only payloads on the NIRS characteristic
 * are decoded. Each payload is one record holding TSI, two floats whose difference becomes HbDiff,
 * a muscle-state byte and a timestamp. A batch is raised only when TSI or HbDiff passes
 * validation, and the muscle state is attached only to such a batch.
 */
using CYMENIA.Common.Data;
using CYMENIA.Common.Util;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.IO.Devices.DeviceServices.SportamonFyer
{
    class SportamonFyerHandler : BaseBluetoothHandler<SportamonFyerSettings>
    {
        public SportamonFyerHandler(IBluetoothDevice device, IBluetoothService serviceInstance) :
            base("Sportamon Frey",
                 device,
                 serviceInstance,
                 false,
                 BluetoothCharacteristicType.SportsmanNotification,
                 BluetoothCharacteristicType.NIRS)
        { }

        public override MeasurementType[] MeasurementTypes => new MeasurementType[] { MeasurementType.TSI, MeasurementType.HbDiff, MeasurementType.MuscleState };

        public override bool SupportsMultipleMeasurementChannels => true;

        protected override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data)
        {
            if (IsDisposed || !Enabled) return;

            // Data on the other characteristic given to the base constructor is ignored.
            if (dataType == BluetoothCharacteristicType.NIRS)
            {
                var packet = SportamonFyerMeasurementData.Parse(data);

                var batch = CreateMeasurementBatch();

                if (IsValid(packet.TSI))
                {
                    batch.Add(MeasurementType.TSI, packet.TSI);
                }
                if (IsValid(packet.HbDiff))
                {
                    batch.Add(MeasurementType.HbDiff, packet.HbDiff);
                }

                // A payload in which both TSI and HbDiff are invalid produces no event at all.
                if (!batch.IsEmpty)
                {
                    // Only post MuscleState if there are other values for TSI / HbDiff
                    if (packet.MuscleState != 0)
                    {
                        batch.Add(MeasurementType.MuscleState, (float)packet.MuscleState);
                    }

                    RaiseMeasurementReceived(batch);
                }
            }
        }

        /// <summary>
        /// Unlike the Sportamon handler, this check rejects zero as well as NaN and infinity.
        /// </summary>
        private bool IsValid(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value) && !MathUtil.IsFloatZero(value);
        }
    }

    public class SportamonFyerMeasurementData
    {
        public SportamonFyerMeasurementData() { }

        public static SportamonFyerMeasurementData Parse(byte[] bytes)
        {
            return new SportamonFyerMeasurementData(bytes);
        }

        private SportamonFyerMeasurementData(byte[] bytes)
        {
            // Fields are taken in this order: TSI, two floats, the muscle-state byte, then a
            // 32-bit timestamp.
            var buffer = new CYMENIA.Util.IO.BitConverterBuffer(bytes, 0, nameof(SportamonFyerMeasurementData));
            
            TSI = buffer.ToSingle();
            float delta1 = buffer.ToSingle();
            float delta3 = buffer.ToSingle();
            // HbDiff is the first of the two floats minus the second. Example: 2.0 minus 0.5 gives
            // 1.5.
            HbDiff = (delta1 - delta3);

            MuscleState = buffer.ToByte();
            var timestamp = buffer.ToUInt32(); // This is likely ignorable
        }

        public float TSI { get; }
        public float HbDiff { get; }
        public byte MuscleState { get; }
    }
}
