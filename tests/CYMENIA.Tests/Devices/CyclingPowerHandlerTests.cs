/*
 * Sends raw Cycling Power Measurement notifications to CyclingPowerHandler and checks the signed
 * watts it records, all on the default channel.
 */
using CYMENIA.Common.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices.DeviceServices.CyclingPower;
using Xunit;

namespace CYMENIA.Tests.Devices
{
    [Collection(DeviceTestCollection.Name)]
    public class CyclingPowerHandlerTests
    {
        [Fact]
        public void InstantaneousPowerIsTheSignedWordAfterTheFlags()
        {
            var service = new TestService(BluetoothServiceType.CyclingPower, BluetoothCharacteristicType.CyclingPowerMeasurement);
            var handler = new CyclingPowerHandler(new ConnectedTestDevice(), service);
            var recorder = new MeasurementRecorder(handler);
            // Discovery runs before any notification is sent.
            handler.DiscoverCharacteristics();
            var measurement = service[BluetoothCharacteristicType.CyclingPowerMeasurement];

            // Flags (pedal balance present) are skipped; 250 W follows, then the balance byte.
            measurement.Notify(0x01, 0x00, 0xFA, 0x00, 0x64);
            // The bytes 0xFA, 0x00 read little-endian give 250.
            Assert.Equal(250f, recorder.Value(MeasurementType.CyclingPower));

            // Back-pedalling reads negative.
            measurement.Notify(0x00, 0x00, 0x9C, 0xFF);
            // The bytes 0x9C, 0xFF form 0xFF9C, which is -100 as a signed 16-bit value.
            Assert.Equal(-100f, recorder.Value(MeasurementType.CyclingPower));
            Assert.All(recorder.Values, x => Assert.Equal(MeasurementChannel.Default, x.Channel));
        }
    }
}
