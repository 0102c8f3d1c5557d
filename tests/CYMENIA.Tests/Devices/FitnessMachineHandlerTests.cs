using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;
using Xunit;

namespace CYMENIA.Tests.Devices
{
    [Collection(DeviceTestCollection.Name)]
    public class FitnessMachineHandlerTests
    {
        [Fact]
        public void IndoorBikeDataFieldsFollowTheirFlagsAndTheFeaturesDecideTheMeasurements()
        {
            var service = new TestService(BluetoothServiceType.FitnessMachine,
                BluetoothCharacteristicType.FitnessMachineFeature,
                BluetoothCharacteristicType.IndoorBikeData,
                BluetoothCharacteristicType.FitnessMachineStatus);
            var handler = new FitnessMachineHandler(new ConnectedTestDevice(), service);
            var recorder = new MeasurementRecorder(handler);
            handler.DiscoverCharacteristics();

            // Machine features: cadence and power; target features: power.
            service[BluetoothCharacteristicType.FitnessMachineFeature].Notify(0x02, 0x40, 0, 0, 0x08, 0, 0, 0);
            Assert.True(handler.CanSetTargetPower);
            Assert.Equal(new[] { MeasurementType.CyclingPower, MeasurementType.Speed, MeasurementType.Cadence }, handler.MeasurementTypes);

            // Flags: cadence (0x04) and power (0x40), speed present (bit 0 clear), with a total
            // distance (0x10) between them that is read and skipped: 30.00 km/h, 90 rpm, 1 km,
            // 200 W.
            service[BluetoothCharacteristicType.IndoorBikeData].Notify(0x54, 0x00, 0xB8, 0x0B, 0xB4, 0x00, 0xE8, 0x03, 0x00, 0xC8, 0x00);
            var batch = recorder.Batches.Single();
            Assert.Equal(30f, batch.Items.Single(x => x.Type == MeasurementType.Speed).Value, 2);
            Assert.Equal(90f, batch.Items.Single(x => x.Type == MeasurementType.Cadence).Value);
            Assert.Equal(200f, batch.Items.Single(x => x.Type == MeasurementType.CyclingPower).Value);

            // A target power set on the machine is reported through the status characteristic.
            service[BluetoothCharacteristicType.FitnessMachineStatus].Notify(0x08, 0x2C, 0x01);
            Assert.Equal(300f, handler.TargetPower);
        }
    }
}
