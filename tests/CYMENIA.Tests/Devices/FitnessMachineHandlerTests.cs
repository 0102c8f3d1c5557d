using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices.DeviceServices.FEC;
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

        [Fact]
        public void RowerCrossTrainerAndFeCTrainerSpeedsAreReadFromTheirOwnFields()
        {
            var service = new TestService(BluetoothServiceType.FitnessMachine,
                BluetoothCharacteristicType.RowerData,
                BluetoothCharacteristicType.CrossTrainerData);
            var handler = new FitnessMachineHandler(new ConnectedTestDevice(), service);
            var recorder = new MeasurementRecorder(handler);
            handler.DiscoverCharacteristics();

            // Rower: average pace (0x10) with stroke rate and count: 20 strokes/min, 5 strokes,
            // 120 s per 500 m, which is 15 km/h.
            service[BluetoothCharacteristicType.RowerData].Notify(0x10, 0x00, 0x28, 0x05, 0x00, 0x78, 0x00);
            Assert.Equal(15f, recorder.Value(MeasurementType.Speed), 2);
            Assert.Equal(20f, recorder.Value(MeasurementType.Cadence));

            // Cross trainer: three flag bytes, then the speed: 12.50 km/h.
            service[BluetoothCharacteristicType.CrossTrainerData].Notify(0x00, 0x00, 0x00, 0xE2, 0x04);
            Assert.Equal(12.5f, recorder.Value(MeasurementType.Speed), 2);

            // FE-C general data page 16 from a trainer (type 25): 5000 mm/s, which is 18 km/h.
            var fec = new TestService(BluetoothServiceType.Trax_FE_C, BluetoothCharacteristicType.FE_C_RX, BluetoothCharacteristicType.FE_C_TX);
            var trainer = new FECHandler(new ConnectedTestDevice(), fec);
            var trainerRecorder = new MeasurementRecorder(trainer);
            trainer.DiscoverCharacteristics();
            fec[BluetoothCharacteristicType.FE_C_TX].Notify(0xA4, 0x09, 0x4E, 0x05, 0x10, 0x19, 0x00, 0x00, 0x88, 0x13, 0xFF, 0x30, 0x00);
            Assert.Equal(18f, trainerRecorder.Value(MeasurementType.Speed), 2);
        }

        [Fact]
        public void TreadmillInclinationIsSignedAndADownhillOneIsRecordedAsZero()
        {
            var service = new TestService(BluetoothServiceType.FitnessMachine, BluetoothCharacteristicType.TreadmillData);
            var handler = new FitnessMachineHandler(new ConnectedTestDevice(), service);
            var recorder = new MeasurementRecorder(handler);
            handler.DiscoverCharacteristics();

            // Flags: inclination and ramp angle (0x08), speed present: 8.00 km/h, inclination -20, ramp 0.
            service[BluetoothCharacteristicType.TreadmillData].Notify(0x08, 0x00, 0x20, 0x03, 0xEC, 0xFF, 0x00, 0x00);
            Assert.Equal(8f, recorder.Value(MeasurementType.Speed), 2);
            Assert.Equal(0f, recorder.Value(MeasurementType.Inclination));
        }
    }
}
