/*
 * Decodes notifications from a PeldeTix device into measurement batches and state events, and
 * encodes the commands sent back to it. OnHandleValue dispatches on the Bluetooth characteristic.
 * Command responses go through ReceiveCommand, while ventilatory, gas-exchange and environment
 * packets each raise one batch. The ventilatory batch sets the time stamp that later gas-exchange
 * and environment batches reuse. The latest good packet of each kind is kept so the environment
 * handler can add EqO2 from all three. PrepCommand frames a command as three bytes.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Util;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V1_4
{
    /// <summary>
    /// Holds parse state across notifications: the shared batch time, the latest packet of each
    /// kind and the last breath state reported.
    /// </summary>
    public class PeldeTixParser_V1_4 : PeldeTixParserBase
    {
        /// <summary>
        /// Time of the last ventilatory batch, stamped onto gas-exchange and environment batches so
        /// all three kinds line up on one time; it stays at the default zero until the first
        /// ventilatory packet parses.
        /// </summary>
        private TimeSpan elapsedTimeDuringVentilatoryMeasurement;
        /// <summary>
        /// Latest successfully parsed packets; each is set back to null when a packet of its kind
        /// fails to parse, which stops EqO2 from being added until a good one arrives again.
        /// </summary>
        private VmVentilatoryMeasureV1_4 latestVentilatoryMeasurement;
        private VmGasExchangeMeasureV1_4 latestGasExchangeMeasurement;
        private VmEnvironmentMeasureV1_4 latestEnvironmentMeasurement;
        /// <summary>
        /// Last breath state passed on, used to drop repeats; because it starts at None, an initial
        /// None from the device is never reported.
        /// </summary>
        private BreathState lastBreathState = BreathState.None;

        public PeldeTixParser_V1_4(PeldeTixHandler handler) : base(handler)
        {
        }

        /// <summary>
        /// This parser reports only the base class's O2-only measurement set.
        /// </summary>
        public override MeasurementType[] GetMeasurementTypes()
        {
            return measurementTypesO2Only;
        }

        public override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data,
            float athleteWeight)
        {
            switch (dataType)
            {
                case BluetoothCharacteristicType.PeldeTixCommunicationOut:
                    // Responses are handled only at exactly six bytes, and other lengths are
                    // dropped silently. Byte 0 is the command id, with unknown ids mapped to
                    // VM_BLE_UNKNOWN_RESPONSE. Bytes 1 and 2 form a little-endian value, so 0x34,
                    // 0x12 gives 0x1234, and the last three bytes are not read.
                    if (data.Length == 6)
                    {
                        var commandType = EnumUtil.Convert(data[0],
                            PeldeTixDeviceCommandType.VM_BLE_UNKNOWN_RESPONSE);
                        var value = (ushort) (data[1] | (data[2] << 8));
                        ReceiveCommand(commandType, value);
                    }

                    break;
                case BluetoothCharacteristicType.PeldeTixVentilatory:
                    // On a failed parse the stored packet is cleared and no batch is raised.
                    if (!VmVentilatoryMeasureV1_4.TryParse(data, out latestVentilatoryMeasurement))
                    {
                        latestVentilatoryMeasurement = null;
                        return;
                    }

                    // The ventilatory batch takes its time from CreateMeasurementBatch, and that
                    // time is saved for the gas-exchange and environment batches that follow.
                    var ventilatoryBatch = CreateMeasurementBatch();
                    elapsedTimeDuringVentilatoryMeasurement = ventilatoryBatch.Time;
                    ventilatoryBatch.Add(MeasurementType.RespiratoryFrequency, latestVentilatoryMeasurement.Rf);
                    ventilatoryBatch.Add(MeasurementType.TidalVolume, latestVentilatoryMeasurement.Tv);
                    ventilatoryBatch.Add(MeasurementType.Ventilation, latestVentilatoryMeasurement.Ve);
                    RaiseMeasurementReceived(ventilatoryBatch);
                    break;
                case BluetoothCharacteristicType.PeldeTixGasExchange:
                    if (!VmGasExchangeMeasureV1_4.TryParse(data, athleteWeight,
                        out latestGasExchangeMeasurement))
                    {
                        latestGasExchangeMeasurement = null;
                        return;
                    }

                    var gasExchangeBatch = CreateMeasurementBatch(elapsedTimeDuringVentilatoryMeasurement);
                    gasExchangeBatch.Add(MeasurementType.FractionOfExpiredOxygen, latestGasExchangeMeasurement.FeO2);
                    gasExchangeBatch.Add(MeasurementType.OxygenConsumption, latestGasExchangeMeasurement.VO2);
                    gasExchangeBatch.Add(MeasurementType.OxygenConsumptionByWeight, latestGasExchangeMeasurement.VO2ByWeight);
                    RaiseMeasurementReceived(gasExchangeBatch);
                    break;
                case BluetoothCharacteristicType.PeldeTixEnvironment:
                    if (!VmEnvironmentMeasureV1_4.TryParse(data,
                        out latestEnvironmentMeasurement))
                    {
                        latestEnvironmentMeasurement = null;
                        return;
                    }

                    var environmentBatch = CreateMeasurementBatch(elapsedTimeDuringVentilatoryMeasurement);
                    environmentBatch.Add(MeasurementType.AmbientPressure, latestEnvironmentMeasurement.Pressure);
                    environmentBatch.Add(MeasurementType.FlowSensorTemp, latestEnvironmentMeasurement.Temperature);
                    environmentBatch.Add(MeasurementType.OxygenSensorHumidity, latestEnvironmentMeasurement.Humidity);
                    // EqO2 needs a ventilatory and a gas-exchange packet that both parsed since
                    // their last failure, and gas-exchange data that reports itself in range.
                    // Otherwise the batch carries only pressure, temperature and humidity.
                    if (latestVentilatoryMeasurement != null && latestGasExchangeMeasurement != null &&
                        latestEnvironmentMeasurement != null && latestGasExchangeMeasurement.IsDataWithinRange)
                    {
                        CalculateEqO2(environmentBatch, latestVentilatoryMeasurement.Rf,
                            latestVentilatoryMeasurement.Tv,
                            latestGasExchangeMeasurement.VO2);
                    }

                    RaiseMeasurementReceived(environmentBatch);
                    break;
            }
        }

        private void ReceiveCommand(PeldeTixDeviceCommandType commandType, ushort value)
        {
            switch (commandType)
            {
                case PeldeTixDeviceCommandType.VM_BLE_SET_STATE:
                case PeldeTixDeviceCommandType.VM_BLE_GET_STATE:
                    // Bit 2 (0x04) of the value is a flag, stored as IsCalibrated, and it is
                    // masked off before the rest is converted to a state. For example, 0x05 sets
                    // the flag and leaves state value 1. Unknown state values map to Idle.
                    var listeningToValveOvershoot = ((value >> 2) & 0b1) == 1;
                    var state = EnumUtil.Convert(value & ~0b0000000000000100, PeldeTixDeviceState.Idle);
                    GasCalibInfo.IsCalibrated = listeningToValveOvershoot;

                    // Calibration progress is kept only while Calibrating and is zeroed in any
                    // other state before listeners are notified.
                    if (state != PeldeTixDeviceState.Calibrating)
                    {
                        GasCalibInfo.CalibrationProgress = 0;
                    }

                    OnStateChanged(state);
                    NotifyUpdateGasCalibrationState();
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_CALIB_PROGRESS:
                    GasCalibInfo.CalibrationProgress = value;
                    NotifyUpdateGasCalibrationState();
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_VENTURI_SIZE:
                    // Unknown venturi size, mask size and idle timeout values fall back to Medium,
                    // Medium and Enabled respectively.
                    var flowSize = EnumUtil.Convert(value, VO2VenturiSize.Medium);
                    OnVenturiSizeChanged(flowSize);
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_MASK_SIZE:
                    var maskSize = EnumUtil.Convert(value, VO2MaskSize.Medium);
                    OnMaskSizeChanged(maskSize);
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_IDLE_TIMEOUT_MODE:
                    var idleTimeoutMode = EnumUtil.Convert(value, VO2IdleTimeoutModes.Enabled);
                    OnIdleTimeoutModeChanged(idleTimeoutMode);
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_ERROR:
                    RaiseDeviceErrorReceived(value);
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_BREATH_STATE_CHANGED:
                    var breathState = EnumUtil.Convert<BreathState>(value, BreathState.None);
                    // Repeated breath states are swallowed, so OnBreathStateChanged fires only on
                    // a change.
                    if (breathState == lastBreathState)
                        break;
                    lastBreathState = breathState;
                    OnBreathStateChanged(breathState);
                    break;
            }
        }

        public override byte[] PrepCommand(PeldeTixDeviceCommandType command, ushort value = 0)
        {
            // Three-byte frame: the command id truncated to one byte, then the value low byte
            // first, so value 0x1234 becomes command, 0x34, 0x12.
            return new[]
            {
                (byte) command,
                (byte) value,
                (byte) (value >> 8)
            };
        }

        public override void SendInitialConnectionCommands(PeldeTixSettings settings)
        {
            // Pushes the stored venturi size, mask size and idle timeout before querying state and
            // gas calibration info; the state reply is handled by the VM_BLE_GET_STATE case of
            // ReceiveCommand.
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_VENTURI_SIZE, (ushort) settings.VenturiSize);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_MASK_SIZE, (ushort) settings.MaskSize);
            // The idle timeout mode is narrowed to a byte and then widened to the ushort
            // parameter.
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_IDLE_TIMEOUT_MODE, (byte) settings.IdleTimeoutMode);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_STATE);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_GAS_CALIBRATION_INFO);
        }

        public override void StartSyringeCalibration(int breathCount, float goalVolume)
        {
            // No-op in 1.4 because we don't support syringes.
        }
    }
}
