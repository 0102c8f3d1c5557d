using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices.DeviceServices.SpeedCadence;
using Xunit;

namespace CYMENIA.Tests.Devices
{
    [Collection(DeviceTestCollection.Name)]
    public class SpeedCadenceHandlerTests
    {
        private static byte[] Packet(uint wheelRevolutions, ushort wheelTime, ushort crankRevolutions, ushort crankTime)
        {
            return new byte[]
            {
                0x03,
                (byte)wheelRevolutions, (byte)(wheelRevolutions >> 8), (byte)(wheelRevolutions >> 16), (byte)(wheelRevolutions >> 24),
                (byte)wheelTime, (byte)(wheelTime >> 8),
                (byte)crankRevolutions, (byte)(crankRevolutions >> 8),
                (byte)crankTime, (byte)(crankTime >> 8)
            };
        }

        [Fact]
        public void SpeedAndCadenceComeFromTheDifferenceOfTwoPacketsAcrossTheTimerWrap()
        {
            var service = new TestService(BluetoothServiceType.CyclingSpeedAndCadence, BluetoothCharacteristicType.CSCMeasurement);
            var handler = new SpeedCadenceHandler(new ConnectedTestDevice(), service);
            var recorder = new MeasurementRecorder(handler);
            handler.DiscoverCharacteristics();
            var measurement = service[BluetoothCharacteristicType.CSCMeasurement];

            // The first packet only sets the reference.
            measurement.Notify(Packet(100, 1024, 50, 1024));
            Assert.Empty(recorder.Batches);

            // One second later (1024 ticks): two turns of the default 2.096 m wheel and one crank
            // turn give 15.09 km/h and 60 rpm.
            measurement.Notify(Packet(102, 2048, 51, 2048));
            Assert.Equal(15.09f, recorder.Value(MeasurementType.Speed));
            Assert.Equal(60f, recorder.Value(MeasurementType.Cadence));

            // Event times are 16-bit and wrap; half a second across the wrap at one crank turn
            // gives 120 rpm.
            measurement.Notify(Packet(103, 65300, 52, 65300));
            measurement.Notify(Packet(104, 277, 53, 277));
            Assert.Equal(120f, recorder.Batches.Last().Items.Single(x => x.Type == MeasurementType.Cadence).Value, 0);
        }
    }
}
