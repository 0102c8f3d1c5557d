/*
 * Turns cycling power measurement notifications into CyclingPower measurements. The handler drops
 * values once disposed or disabled, parses the rest with CyclingPowerMeasurementData, and raises
 * only the parsed power through the base handler. The flags word is kept on the parsed object,
 * where isFlag tests its bits.
 */
using System;
using Newtonsoft.Json;

namespace CYMENIA.IO.Devices.DeviceServices.CyclingPower
{
    public class CyclingPowerHandler : BaseBluetoothHandler<CyclingPowerSettings>
    {
        public CyclingPowerHandler(IBluetoothDevice device, Bluetooth.IBluetoothService serviceInstance)
            : base("Cycling Power",
               device,
               serviceInstance,
               false,
               Bluetooth.BluetoothCharacteristicType.CyclingPowerMeasurement)
        {
        }

        public override Common.Data.MeasurementType[] MeasurementTypes { get { return new Common.Data.MeasurementType[] { Common.Data.MeasurementType.CyclingPower }; } }
        public override bool SupportsMultipleMeasurementChannels { get { return true; } }

        protected override void OnHandleValue(Bluetooth.BluetoothCharacteristicType dataType, byte[] data)
        {
            if (IsDisposed || !Enabled)
            {
                return;
            }

            if( dataType == Bluetooth.BluetoothCharacteristicType.CyclingPowerMeasurement)
            {
                // Parsing throws from BitConverter if data is null or shorter than four bytes, and
                // nothing in this method catches it.
                CyclingPowerMeasurementData dat = CyclingPowerMeasurementData.Parse( data );

                RaiseMeasurementReceived( Common.Data.MeasurementType.CyclingPower, dat.Power );
            }
        }
    }


    public class CyclingPowerMeasurementData
    {
        public CyclingPowerMeasurementFlags Flags { get; }
        public short Power { get; }

        /// <summary>
        /// Bytes 0 and 1 form an unsigned 16-bit flags word and bytes 2 and 3 a signed 16-bit
        /// power, both in the byte order BitConverter uses on the running machine.
        /// </summary>
        public CyclingPowerMeasurementData(byte[] bytes)
        {
            Flags = (CyclingPowerMeasurementFlags)BitConverter.ToUInt16(bytes, 0);

            int pos = 2;

            Power = BitConverter.ToInt16(bytes, pos);
            pos += 2;
        }

        /// <summary>
        /// True only when every bit of mask is set: with Flags 0x0005, mask 0x0004 gives true and
        /// mask 0x0006 gives false.
        /// </summary>
        private bool isFlag(CyclingPowerMeasurementFlags mask)
        {
            return (Flags & mask) == mask;
        }

        public static CyclingPowerMeasurementData Parse( byte[] bytes )
        {
            return new CyclingPowerMeasurementData( bytes );
        }
    }


    [JsonObject]
    public class CyclingPowerSettings : BaseDeviceServiceSettings
    {
    }
}
