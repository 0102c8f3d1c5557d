/*
 * Feeds raw heart-rate measurement packets to the handler through a test service and checks what
 * the recorder receives. It covers the rate in 8-bit and 16-bit form, every RR interval in order,
 * and nothing at all for a zero rate.
 */
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices.DeviceServices.HeartRate;
using Xunit;

namespace CYMENIA.Tests.Devices
{
    [Collection(DeviceTestCollection.Name)]
    public class HeartRateHandlerTests
    {
        [Fact]
        public void HeartRateInBothWidthsWithEveryRRIntervalAndZeroDropped()
        {
            var service = new TestService(BluetoothServiceType.HeartRate, BluetoothCharacteristicType.HeartRateMeasurement);
            var handler = new HeartRateHandler(new ConnectedTestDevice(), service);
            var recorder = new MeasurementRecorder(handler);
            handler.DiscoverCharacteristics();
            var measurement = service[BluetoothCharacteristicType.HeartRateMeasurement];

            // 8-bit rate 72 with two RR intervals (800 and 810 in 1/1024 s): both count, in order.
            measurement.Notify(0x10, 72, 0x20, 0x03, 0x2A, 0x03);
            Assert.Equal(72f, recorder.Value(MeasurementType.HeartRate));
            // Flag 0x10 marks RR intervals as present. Each interval is a little-endian pair.
            Assert.Equal(new[] { 800f, 810f }, recorder.Values.Where(x => x.Type == MeasurementType.HeartRRInterval).Select(x => x.Value));

            // 16-bit rate 300.
            measurement.Notify(0x01, 0x2C, 0x01);
            // With flag bit 0 set, the rate is read as 16 bits little-endian, so 0x012C is 300.
            Assert.Equal(300f, recorder.Value(MeasurementType.HeartRate));

            // A rate of 0 (no skin contact) raises nothing.
            var count = recorder.Values.Count;
            measurement.Notify(0x00, 0);
            // The count is taken beforehand, so any value at all raised by the zero packet would
            // show here.
            Assert.Equal(count, recorder.Values.Count);
        }
    }
}
