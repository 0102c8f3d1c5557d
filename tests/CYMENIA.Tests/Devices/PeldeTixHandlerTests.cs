using System;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using Xunit;

namespace CYMENIA.Tests.Devices
{
    /// <summary>
    /// The analyzer handler picks the protocol of the firmware from the model number; each version
    /// frames its commands differently and decodes the same breath into the same values.
    /// </summary>
    [Collection(DeviceTestCollection.Name)]
    public class PeldeTixHandlerTests
    {
        private static byte[] Words(int length, params int[] values)
        {
            var bytes = new byte[Math.Max(length, values.Length * 2)];
            for (var i = 0; i < values.Length; i++)
            {
                bytes[2 * i] = (byte)values[i];
                bytes[2 * i + 1] = (byte)(values[i] >> 8);
            }
            return bytes;
        }

        private static (PeldeTixHandler handler, TestService service, MeasurementRecorder recorder) Connect(string modelNumber)
        {
            var service = new TestService(BluetoothServiceType.PeldeTix,
                BluetoothCharacteristicType.PeldeTixCommunicationIn,
                BluetoothCharacteristicType.PeldeTixCommunicationOut,
                BluetoothCharacteristicType.PeldeTixDataMeasurement,
                BluetoothCharacteristicType.PeldeTixVentilatory,
                BluetoothCharacteristicType.PeldeTixGasExchange,
                BluetoothCharacteristicType.PeldeTixEnvironment);
            var handler = new PeldeTixHandler(new ConnectedTestDevice(modelNumber), service);
            var recorder = new MeasurementRecorder(handler);
            handler.DiscoverCharacteristics();
            return (handler, service, recorder);
        }

        [Theory]
        [InlineData("1.3.0", PeldeTixDeviceVersion.V1_3)]
        [InlineData("1.4.2", PeldeTixDeviceVersion.V1_4)]
        [InlineData("1.6.1", PeldeTixDeviceVersion.V1_6_1)]
        [InlineData("2.0.7", PeldeTixDeviceVersion.V2_0)]
        public void EachFirmwareVersionFramesCommandsAndDecodesBreathsByItsOwnProtocol(string modelNumber, PeldeTixDeviceVersion version)
        {
            var (handler, service, recorder) = Connect(modelNumber);
            var commandIn = service[BluetoothCharacteristicType.PeldeTixCommunicationIn];
            var commandOut = service[BluetoothCharacteristicType.PeldeTixCommunicationOut];
            Assert.Equal(version, handler.DeviceVersion);

            // Subscribing to the replies sent the stored settings; the venturi size (Medium = 1)
            // goes first in every version, framed as that version frames commands.
            var venturi = commandIn.Writes.First();
            var expectedFrame = version switch
            {
                PeldeTixDeviceVersion.V1_3 => new byte[] { 4, 1 },
                PeldeTixDeviceVersion.V1_4 => new byte[] { 4, 1, 0 },
                _ => new byte[] { 4, 0, 1, 0 }
            };
            Assert.Equal(expectedFrame, venturi);

            // The device reports it is recording (state 2), again in its own reply framing.
            var stateReply = version switch
            {
                PeldeTixDeviceVersion.V1_3 => new byte[] { 2, 2 },
                PeldeTixDeviceVersion.V1_4 => new byte[] { 2, 2, 0, 0, 0, 0 },
                _ => new byte[] { 2, 0, 2, 0 }
            };
            commandOut.Notify(stateReply);
            Assert.Equal(PeldeTixDeviceState.Recording, handler.State);

            // One breath: 20 /min of 1.50 L (30 L/min), FeO2 16.50 %, 2000 mL/min of O2,
            // 1013.2 hPa, 25 degrees, 50 % humidity. Version 2.0 sends 16-byte packets with the
            // raw VO2 in sixths and adds CO2.
            var v2 = version == PeldeTixDeviceVersion.V2_0;
            service[BluetoothCharacteristicType.PeldeTixVentilatory].Notify(Words(v2 ? 16 : 6, 2000, 150, 3000));
            service[BluetoothCharacteristicType.PeldeTixGasExchange].Notify(v2 ? Words(16, 1650, 450, 12000, 10800) : Words(4, 1650, 2000));
            service[BluetoothCharacteristicType.PeldeTixEnvironment].Notify(Words(v2 ? 16 : 6, 10132, 2500, 5000));

            Assert.Equal(20f, recorder.Value(MeasurementType.RespiratoryFrequency));
            Assert.Equal(1.5f, recorder.Value(MeasurementType.TidalVolume));
            Assert.Equal(30f, recorder.Value(MeasurementType.Ventilation));
            Assert.Equal(16.5f, recorder.Value(MeasurementType.FractionOfExpiredOxygen));
            Assert.Equal(2000f, recorder.Value(MeasurementType.OxygenConsumption));
            Assert.Equal(1013.2, recorder.Value(MeasurementType.AmbientPressure), 1);
            Assert.Equal(25f, recorder.Value(MeasurementType.FlowSensorTemp));
            Assert.Equal(50f, recorder.Value(MeasurementType.OxygenSensorHumidity));
            // Litres breathed per litre of O2: 30 / 2.
            Assert.Equal(15f, recorder.Value(MeasurementType.EqO2));

            if (v2)
            {
                Assert.Equal(1800f, recorder.Value(MeasurementType.CarbonDioxideProduction));
                Assert.Equal(0.9f, recorder.Value(MeasurementType.RespiratoryExchangeRatio));
                // Weir: 3.941 * 2.0 + 1.106 * 1.8 kcal/min.
                Assert.Equal(9.87f, recorder.Value(MeasurementType.OxygenConsumptionCalorie));
            }
            else
            {
                Assert.False(recorder.Has(MeasurementType.CarbonDioxideProduction));
            }

            // Every value of the same breath carries the time of its ventilatory packet.
            Assert.Single(recorder.Batches.Select(x => x.Time).Distinct());
        }

        [Fact]
        public void SyringeCalibrationProgressAndFlagsFollowTheDevice()
        {
            var (handler, service, _) = Connect("1.5.0");
            var commandIn = service[BluetoothCharacteristicType.PeldeTixCommunicationIn];
            var commandOut = service[BluetoothCharacteristicType.PeldeTixCommunicationOut];
            commandIn.Writes.Clear();

            handler.BeginThreeLitreSyringeCalibration();

            // Ten breaths of 3.000 L, then the switch to flow calibration (state 3).
            Assert.Equal(new[] { new byte[] { 19, 0, 10, 0 }, new byte[] { 21, 0, 0xB8, 0x0B }, new byte[] { 1, 0, 3, 0 } }, commandIn.Writes);

            commandOut.Notify(1, 0, 3, 0);
            Assert.True(handler.IsCalibratingSyringe);

            // 5 of 10 breaths done.
            commandOut.Notify(23, 0, 5, 10);
            Assert.Equal(50f, handler.SyringeProgress);

            // The medium venturi is now calibrated.
            commandOut.Notify(24, 0, 2, 0);
            commandOut.Notify(2, 0, 0, 0);
            Assert.False(handler.IsCalibratingSyringe);
            Assert.True(handler.IsSyringeCalibrated);
        }
    }
}
