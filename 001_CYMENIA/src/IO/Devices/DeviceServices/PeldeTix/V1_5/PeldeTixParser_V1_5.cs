/*
 * Decodes notifications from a PeldeTix device and encodes commands to it, covering measurements,
 * gas and flow-sensor (syringe) calibration, and Memfault data. OnHandleValue dispatches on the
 * characteristic. Command responses go through ReceiveCommand, measurement packets become batches
 * stamped with the last ventilatory time, and calibration packets become metrics events plus
 * diagnostic text. Memfault packets are parsed with a running packet count and stored on a
 * background thread. Each stored packet bumps the count and sends it to the device. PrepCommand
 * frames commands as four bytes, and SendInitialConnectionCommands pushes settings and then
 * queries device status.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.IO.Bluetooth;
using CYMENIA.Services.Memfault;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V1_5
{
    /// <summary>
    /// Holds parse state across notifications, including the Memfault packet count shared by the
    /// parse path, the background store and the device's replies.
    /// </summary>
    public class PeldeTixParser_V1_5 : PeldeTixParserBase
    {
        /// <summary>
        /// Time of the last ventilatory batch, reused as the time of gas-exchange and environment
        /// batches; it is zero until the first ventilatory packet parses.
        /// </summary>
        private TimeSpan elapsedTimeDuringVentilatoryMeasurement;
        /// <summary>
        /// Latest good packets; a failed parse sets the matching field to null, which blocks EqO2
        /// and calorie values until that kind parses again.
        /// </summary>
        private VmVentilatoryMeasureV1_5 latestVentilatoryMeasurement;
        private VmGasExchangeMeasureV1_5 latestGasExchangeMeasurement;
        private VmEnvironmentMeasureV1_5 latestEnvironmentMeasurement;
        private BreathState lastBreathState = BreathState.None;
        /// <summary>
        /// Running count of stored Memfault packets, and a ushort, so it wraps to 0 after 65535. It
        /// is passed into each parse, incremented after a successful AddAsync, and overwritten by a
        /// VM_BLE_GET_MEMFAULT_PACKET_RX reply.
        /// </summary>
        private ushort memfaultPacketCount;

        public PeldeTixParser_V1_5(PeldeTixHandler handler) : base(handler)
        {
        }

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
                    // Responses must be exactly four bytes: a 16-bit command id at offset 0 and a
                    // 16-bit value at offset 2, both read with BitConverter. Unknown ids map to
                    // VM_BLE_UNKNOWN_RESPONSE, and other lengths are ignored.
                    if (data.Length == 4)
                    {
                        var commandType = EnumUtil.Convert(BitConverter.ToUInt16(data, 0),
                            PeldeTixDeviceCommandType.VM_BLE_UNKNOWN_RESPONSE);
                        var value = BitConverter.ToUInt16(data, 2);
                        ReceiveCommand(commandType, value);
                    }
                    break;
                case BluetoothCharacteristicType.PeldeTixVentilatory:
                    if (!VmVentilatoryMeasureV1_5.TryParse(data, out latestVentilatoryMeasurement))
                    {
                        latestVentilatoryMeasurement = null;
                        return;
                    }
                    // The ventilatory batch takes its time from CreateMeasurementBatch and saves
                    // it for the gas-exchange and environment batches.
                    var ventilatoryBatch = CreateMeasurementBatch();
                    elapsedTimeDuringVentilatoryMeasurement = ventilatoryBatch.Time;
                    ventilatoryBatch.Add(MeasurementType.RespiratoryFrequency, latestVentilatoryMeasurement.Rf);
                    ventilatoryBatch.Add(MeasurementType.TidalVolume, latestVentilatoryMeasurement.Tv);
                    ventilatoryBatch.Add(MeasurementType.Ventilation, latestVentilatoryMeasurement.Ve);
                    RaiseMeasurementReceived(ventilatoryBatch);
                    break;
                case BluetoothCharacteristicType.PeldeTixGasExchange:
                    if (!VmGasExchangeMeasureV1_5.TryParse(data, athleteWeight,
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
                    if (!VmEnvironmentMeasureV1_5.TryParse(data, out latestEnvironmentMeasurement))
                    {
                        latestEnvironmentMeasurement = null;
                        return;
                    }
                    var environmentBatch = CreateMeasurementBatch(elapsedTimeDuringVentilatoryMeasurement);
                    environmentBatch.Add(MeasurementType.AmbientPressure, latestEnvironmentMeasurement.Pressure);
                    environmentBatch.Add(MeasurementType.FlowSensorTemp, latestEnvironmentMeasurement.Temperature);
                    environmentBatch.Add(MeasurementType.OxygenSensorHumidity, latestEnvironmentMeasurement.Humidity);
                    // Derived values need a good ventilatory and gas-exchange packet and in-range
                    // gas data. EqO2 is computed from Rf, Tv and VO2, and calories are computed
                    // from VO2.
                    if (latestVentilatoryMeasurement != null && latestGasExchangeMeasurement != null &&
                        latestEnvironmentMeasurement != null && latestGasExchangeMeasurement.IsDataWithinRange)
                    {
                        CalculateEqO2(environmentBatch, latestVentilatoryMeasurement.Rf,
                            latestVentilatoryMeasurement.Tv,
                            latestGasExchangeMeasurement.VO2);
                        CalculateCalories(environmentBatch, latestGasExchangeMeasurement.VO2,
                            latestGasExchangeMeasurement.VO2);
                    }
                    RaiseMeasurementReceived(environmentBatch);
                    break;
                case BluetoothCharacteristicType.PeldeTixGasCalbiration:
                    // A calibration packet that fails to parse is dropped without touching the
                    // stored measurement packets. A good one raises a metrics event and records
                    // its text form as device diagnostics.
                    if (!VmGasCalibrationMeasureV1_5.TryParse(data, out var gasCalibrationMeasure))
                    {
                        return;
                    }
                    var gasCalibrationMetrics =
                        new GasCalibrationMetrics(gasCalibrationMeasure.AdcValue,
                            gasCalibrationMeasure.AdcCoefficient, gasCalibrationMeasure.Pressure,
                            gasCalibrationMeasure.Temperature, gasCalibrationMeasure.O2Thermistor,
                            gasCalibrationMeasure.Humidity);
                    OnGasCalibrationChanged(gasCalibrationMetrics);
                    RecordDeviceDiagnostics(gasCalibrationMeasure.ToString());
                    break;
                case BluetoothCharacteristicType.PeldeTixFlowCalbiration:
                    // Same pattern as gas calibration, carrying goal volume, breath statistics and
                    // the venturi size used.
                    if (!VmSyringeCalibrationMeasureV1_5.TryParse(data,
                        out var syringeCalibrationMeasure))
                    {
                        return;
                    }
                    var syringeCalibrationMetrics = new SyringeCalibrationMetrics(
                        syringeCalibrationMeasure.GoalVolume, syringeCalibrationMeasure.Mean,
                        syringeCalibrationMeasure.StdDev, syringeCalibrationMeasure.Max, syringeCalibrationMeasure.Min,
                        syringeCalibrationMeasure.BreathCount, syringeCalibrationMeasure.VenturiSize);
                    OnSyringeCalibrationChanged(syringeCalibrationMetrics);
                    RecordDeviceDiagnostics(syringeCalibrationMeasure.ToString());
                    break;
                case BluetoothCharacteristicType.VO2MemfaultData:
                    // The service is resolved from the locator on each packet, and a packet that
                    // does not parse with the serial number and current count is skipped.
                    var memfaultService = DefaultServiceLocator.Get<MemfaultService>();
                    if (!memfaultService.TryParse(data, _handler.Device.Information.SerialNumber, memfaultPacketCount,
                        out var packet))
                    {
                        break;
                    }
                    // Storage runs off the handler thread. The count is incremented and sent to
                    // the device only after AddAsync reports success, so a failed add leaves the
                    // count unchanged and sends nothing.
                    ThreadHelper.RunOnBackgroundThread(async () =>
                    {
                        if (await memfaultService.AddAsync(packet))
                        {
                            memfaultPacketCount++;
                            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_MEMFAULT_PACKET_RX, memfaultPacketCount);
                        }
                    });
                    break;
            }
        }

        private void ReceiveCommand(PeldeTixDeviceCommandType commandType, ushort value)
        {
            switch (commandType)
            {
                case PeldeTixDeviceCommandType.VM_BLE_SET_STATE:
                case PeldeTixDeviceCommandType.VM_BLE_GET_STATE:
                    // Here the flag is bit 4 (0x10), masked off before state conversion. For
                    // example, 0x13 gives IsCalibrated true and state value 3. Unknown states map
                    // to Idle.
                    var listeningToValveOvershoot = (value & 0x10) != 0;
                    var state = PeldeTixDeviceState.Idle;
                    state = EnumUtil.Convert((ushort) (value & ~0x10), PeldeTixDeviceState.Idle);
                    GasCalibInfo.IsCalibrated = listeningToValveOvershoot;
                    // Progress is zeroed outside Calibrating; then the state is logged and both
                    // gas and flow calibration listeners are notified.
                    if (state != PeldeTixDeviceState.Calibrating)
                    {
                        GasCalibInfo.CalibrationProgress = 0;
                    }
                    RecordDeviceDiagnostics($"state:{state} isCalib:{listeningToValveOvershoot}");
                    OnStateChanged(state);
                    NotifyUpdateGasCalibrationState();
                    NotifyUpdateFlowCalibrationState();
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_CALIB_PROGRESS:
                    GasCalibInfo.CalibrationProgress = value;
                    NotifyUpdateGasCalibrationState();
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_VENTURI_SIZE:
                    // Unknown venturi size, mask size and idle timeout values fall back to Medium,
                    // Medium and Enabled.
                    var flowSize = EnumUtil.Convert(value, VO2VenturiSize.Medium);
                    OnVenturiSizeChanged(flowSize);
                    RecordDeviceDiagnostics($"ventureSize:{flowSize}");
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_MASK_SIZE:
                    var maskSize = EnumUtil.Convert(value, VO2MaskSize.Medium);
                    OnMaskSizeChanged(maskSize);
                    RecordDeviceDiagnostics($"maskSize:{maskSize}");
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_IDLE_TIMEOUT_MODE:
                    var idleTimeoutMode = EnumUtil.Convert(value, VO2IdleTimeoutModes.Enabled);
                    OnIdleTimeoutModeChanged(idleTimeoutMode);
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_ERROR:
                    RaiseDeviceErrorReceived(value);
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_BREATH_STATE_CHANGED:
                    var breathState = EnumUtil.Convert(value, BreathState.None);
                    // Repeated breath states are dropped, so OnBreathStateChanged fires only on a
                    // change; starting from None, an initial None is never reported.
                    if (breathState == lastBreathState)
                        break;
                    lastBreathState = breathState;
                    OnBreathStateChanged(breathState);
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_SYRINGE_BREATH_COUNT:
                    // Only 2 to 25 breaths inclusive are accepted; other values are logged and not
                    // passed on.
                    if (value > 25 || value < 2)
                    {
                        RecordDeviceDiagnostics($"VM Syringe.BreathCount out of range: {value}");
                        break;
                    }
                    OnSyringeBreathCountChanged(value);
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_SYRINGE_VOLUME:
                    // The value is in thousandths, so 3000 becomes 3.0. Only 0 to 25 inclusive is
                    // accepted, so raw values above 25000 are logged and dropped.
                    var syringeVolume = value / 1000f;
                    if (float.IsNaN(syringeVolume) || syringeVolume < 0 || syringeVolume > 25)
                    {
                        RecordDeviceDiagnostics($"VM Syringe.Volume out of range: {syringeVolume}");
                        break;
                    }
                    OnSyringeVolumeChanged(syringeVolume);
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_SYRINGE_FLAGS:
                    // The raw value is cast straight to the flags enum, so any bit pattern is
                    // passed on as is.
                    var syringeVenturiFlags = (VO2SyringeVenturiFlags) value;
                    OnSyringeFlagsChanged(syringeVenturiFlags);
                    NotifyUpdateFlowCalibrationState();
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_SYRINGE_PROGRESS:
                    // The low byte is breaths done and the high byte is the total: 0x0A05 gives 5
                    // of 10, or 50 percent. A zero total yields 0 instead of dividing by zero. The
                    // result is rounded and clamped to 0 to 100, so 12 of 10 shows 100.
                    var divider = (byte)value;
                    var breathCount = value >> 8;
                    var syringeProgress = breathCount == 0 ? 0d : (double) divider / breathCount;
                    syringeProgress = Math.Round(syringeProgress * 100);
                    syringeProgress = Math.Min(Math.Max(syringeProgress, 0d), 100d);
                    OnSyringeProgressChanged((float) syringeProgress);
                    NotifyUpdateFlowCalibrationState();
                    RecordDeviceDiagnostics($"syringeProgress:{syringeProgress} breaths:{divider} total:{breathCount}");
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_MEMFAULT_PACKET_RX:
                    // The device's count replaces the local one, so later parses and count reports
                    // continue from it.
                    memfaultPacketCount = value;
                    break;
            }
        }

        public override byte[] PrepCommand(PeldeTixDeviceCommandType command, ushort value = 0)
        {
            // Four-byte little-endian frame: command id low then high byte, then value low then
            // high byte, so value 0x1234 ends with 0x34, 0x12.
            var commandInt = (ushort) command;
            return new[]
            {
                (byte) commandInt,
                (byte) (commandInt >> 8),
                (byte) value,
                (byte) (value >> 8)
            };
        }

        public override void SendInitialConnectionCommands(PeldeTixSettings settings)
        {
            // Settings are sent before the status queries, and the syringe goal volume is
            // converted by PrepareSyringeVolumeForTx before sending.
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_VENTURI_SIZE, (ushort) settings.VenturiSize);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_MASK_SIZE, (ushort) settings.MaskSize);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_IDLE_TIMEOUT_MODE, (byte) settings.IdleTimeoutMode);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_SYRINGE_BREATH_COUNT,
                (ushort) settings.SyringeBreathCount);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_SYRINGE_VOLUME,
                VmSyringeCalibrationMeasureV1_5.PrepareSyringeVolumeForTx(settings.SyringeGoalVolume));
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_STATE);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_GAS_CALIBRATION_INFO);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_SYRINGE_PROGRESS);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_SYRINGE_FLAGS);
            // Memfault queries go only to devices whose version supports reporting, and the packet
            // count is requested before the packets.
            if (PeldeTixDeviceVersionHelper.SupportsMemfaultReporting(_handler.DeviceVersion))
            {
                SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_MEMFAULT_PACKET_RX);
                SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_MEMFAULT_PACKETS);
            }
        }

        public override void StartSyringeCalibration(int breathCount, float goalVolume)
        {
            // Breath count and goal volume are sent before the state change to
            // CalibrateFlowSensor, and the breath count is narrowed to ushort.
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_SYRINGE_BREATH_COUNT, (ushort)breathCount);
            SendCommand(
                PeldeTixDeviceCommandType.VM_BLE_SET_SYRINGE_VOLUME,
                VmSyringeCalibrationMeasureV1_5.PrepareSyringeVolumeForTx(goalVolume)
            );
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_STATE,
                (ushort)PeldeTixDeviceState.CalibrateFlowSensor);
        }
    }
}
