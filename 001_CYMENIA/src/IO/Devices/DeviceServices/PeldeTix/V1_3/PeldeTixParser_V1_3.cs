/*
 * Decodes PeldeTix protocol 1.3 Bluetooth notifications into measurement batches and device
 * events, and builds outgoing two-byte commands. OnHandleValue dispatches on the characteristic.
 * Ventilatory packets set a timestamp that later gas-exchange and environment batches reuse, so
 * those streams share one time. Environment packets also derive EqO2 once ventilatory and
 * gas-exchange readings have been seen, while legacy packets carry every value in a single
 * message. Two-byte responses go to ReceiveCommand, which updates gas calibration info and raises
 * state, venturi, timeout, breath and error notifications.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Util;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V1_3
{
    public class PeldeTixParser_V1_3 : PeldeTixParserBase
    {
        /// <summary>
        /// Stays TimeSpan.Zero until the first ventilatory packet arrives, and that value is what
        /// any earlier gas-exchange or environment batch is stamped with.
        /// </summary>
        private TimeSpan elapsedTimeDuringVentilatoryMeasurement;
        /// <summary>
        /// These stay null until the first packet of each kind parses, and together they gate the
        /// EqO2 calculation.
        /// </summary>
        private VmVentilatoryMeasureV1_3 latestVentilatoryMeasurement;
        private VmGasExchangeMeasureV1_3 latestGasExchangeMeasurement;
        private VmEnvironmentMeasureV1_3 latestEnvironmentMeasurement;
        /// <summary>
        /// Used to suppress repeated breath-state notifications. Because it starts at None, an
        /// initial None report raises nothing.
        /// </summary>
        private BreathState lastBreathState = BreathState.None;

        public PeldeTixParser_V1_3(PeldeTixHandler handler)
            : base(handler)
        {
        }

        public override MeasurementType[] GetMeasurementTypes()
        {
            return measurementTypesO2Only;
        }

        public override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data, float athleteWeight)
        {
            switch (dataType)
            {
                case BluetoothCharacteristicType.PeldeTixCommunicationOut:
                    // Command responses are exactly [command, value], and payloads of any other
                    // length are ignored.
                    if (data.Length == 2)
                    {
                        // VM_BLE_UNKNOWN_RESPONSE is passed as the fallback for Convert.
                        // ReceiveCommand has no case for it, so a response converted to it does
                        // nothing.
                        PeldeTixDeviceCommandType cmd = ((int)data[0]).Convert(PeldeTixDeviceCommandType.VM_BLE_UNKNOWN_RESPONSE);
                        byte cmdValue = data[1];
                        ReceiveCommand(cmd, cmdValue);
                    }
                    break;

                case BluetoothCharacteristicType.PeldeTixVentilatory:
                    // A failed parse drops the packet without raising a batch or updating the
                    // stored readings.
                    if (!VmVentilatoryMeasureV1_3.TryParse(data, out VmVentilatoryMeasureV1_3 ventilatory))
                        break;

                    var batch1 = CreateMeasurementBatch();

                    // Recording this time lets the gas-exchange and environment batches that
                    // follow carry the same time as this ventilatory batch.
                    elapsedTimeDuringVentilatoryMeasurement = batch1.Time;
                    latestVentilatoryMeasurement = ventilatory;

                    batch1.Add(MeasurementType.RespiratoryFrequency, latestVentilatoryMeasurement.Rf);
                    batch1.Add(MeasurementType.TidalVolume, latestVentilatoryMeasurement.Tv);
                    batch1.Add(MeasurementType.Ventilation, latestVentilatoryMeasurement.Ve);
                    RaiseMeasurementReceived(batch1);
                    break;

                case BluetoothCharacteristicType.PeldeTixGasExchange:
                    if (!VmGasExchangeMeasureV1_3.TryParse(data, athleteWeight, out VmGasExchangeMeasureV1_3 gasExchange))
                        break;

                    latestGasExchangeMeasurement = gasExchange;

                    // Stamped with the ventilatory time rather than a fresh one.
                    var batch2 = CreateMeasurementBatch(elapsedTimeDuringVentilatoryMeasurement);

                    batch2.Add(MeasurementType.FractionOfExpiredOxygen, latestGasExchangeMeasurement.FeO2);
                    batch2.Add(MeasurementType.OxygenConsumption, latestGasExchangeMeasurement.VO2);
                    batch2.Add(MeasurementType.OxygenConsumptionByWeight, latestGasExchangeMeasurement.VO2ByWeight);

                    RaiseMeasurementReceived(batch2);
                    break;

                case BluetoothCharacteristicType.PeldeTixEnvironment:
                    if (!VmEnvironmentMeasureV1_3.TryParse(data, out VmEnvironmentMeasureV1_3 environment))
                        break;

                    latestEnvironmentMeasurement = environment;

                    var batch3 = CreateMeasurementBatch(elapsedTimeDuringVentilatoryMeasurement);

                    batch3.Add(MeasurementType.AmbientPressure, latestEnvironmentMeasurement.Pressure);
                    batch3.Add(MeasurementType.FlowSensorTemp, latestEnvironmentMeasurement.Temperature);
                    batch3.Add(MeasurementType.OxygenSensorHumidity, latestEnvironmentMeasurement.Humidity);

                    // EqO2 is added only after at least one ventilatory and one gas-exchange
                    // packet have parsed, and it uses the latest of each.
                    if(latestVentilatoryMeasurement != null && latestGasExchangeMeasurement != null && latestEnvironmentMeasurement != null)
                    {
                        CalculateEqO2(batch3, 
                            latestVentilatoryMeasurement.Rf, 
                            latestVentilatoryMeasurement.Tv, 
                            latestGasExchangeMeasurement.VO2);
                    }

                    RaiseMeasurementReceived(batch3);
                    break;

                case BluetoothCharacteristicType.PeldeTixDataMeasurement:
                    if(!VmLegacyMeasure.TryParse(data, athleteWeight, out VmLegacyMeasure legacy))
                    {
                        break;
                    }

                    // The legacy packet gets its own batch time and does not update the shared
                    // ventilatory timestamp.
                    var batch4 = CreateMeasurementBatch();

                    batch4.Add(MeasurementType.RespiratoryFrequency, legacy.Rf);
                    batch4.Add(MeasurementType.TidalVolume, legacy.Tv);
                    batch4.Add(MeasurementType.Ventilation, legacy.Ve);

                    // In flow-only mode the O2 fields hold placeholder values, so only the flow
                    // and sensor values are reported.
                    if (!legacy.IsFlowOnly)
                    {
                        batch4.Add(MeasurementType.FractionOfExpiredOxygen, legacy.FeO2);
                        batch4.Add(MeasurementType.OxygenConsumption, legacy.VO2);
                        batch4.Add(MeasurementType.OxygenConsumptionByWeight, legacy.VO2ByWeight);
                        batch4.Add(MeasurementType.EqO2, legacy.EqO2);
                    }

                    batch4.Add(MeasurementType.FlowSensorTemp, legacy.ExhaleTemp);
                    batch4.Add(MeasurementType.OxygenSensorHumidity, legacy.OxygenSensorHumidity);

                    RaiseMeasurementReceived(batch4);
                    break;
            }
        }

        /// <summary>
        /// Applies one decoded command response. SET_STATE and GET_STATE share the same decoding,
        /// and commands without a case are ignored.
        /// </summary>
        private void ReceiveCommand(PeldeTixDeviceCommandType command, byte value)
        {
            switch (command)
            {
                case PeldeTixDeviceCommandType.VM_BLE_SET_STATE:
                case PeldeTixDeviceCommandType.VM_BLE_GET_STATE:
                    PeldeTixDeviceState state = PeldeTixDeviceState.Idle;

                    // Update gas calib info
                    bool isCalibrated = ((value & 0x04) != 0);

                    // Bit 0x04 is the calibration flag and the remaining bits are the state.
                    // Example: 0x06 gives IsCalibrated true and converts 0x02 as the state.
                    state = ((value & ~0x04)).Convert(PeldeTixDeviceState.Idle);
           
                    GasCalibInfo.IsCalibrated = isCalibrated;
                    // Leaving the Calibrating state zeroes any stale progress before listeners are
                    // notified.
                    if (state != PeldeTixDeviceState.Calibrating)
                    {
                        GasCalibInfo.CalibrationProgress = 0;
                    }

                    OnStateChanged(state);
                    // Notifying after the state change means listeners see both the calibration
                    // flag and the progress already updated.
                    NotifyUpdateGasCalibrationState();

                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_CALIB_PROGRESS:
                    // The raw byte is stored as the progress, so its range is 0 to 255.
                    GasCalibInfo.CalibrationProgress = value;
                    NotifyUpdateGasCalibrationState();
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_VENTURI_SIZE:
                    // Medium is passed as the fallback value for Convert.
                    VO2VenturiSize venSize = ((int)value).Convert(VO2VenturiSize.Medium);
                    OnVenturiSizeChanged(venSize);
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_IDLE_TIMEOUT_MODE:
                    // Enabled is passed as the fallback value for Convert.
                    VO2IdleTimeoutModes idleTime = ((int)value).Convert(VO2IdleTimeoutModes.Enabled);
                    OnIdleTimeoutModeChanged(idleTime);
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_ERROR:
                    // The raw error byte is passed on to the base class unchanged.
                    RaiseDeviceErrorReceived(value);
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_BREATH_STATE_CHANGED:
                    BreathState breathState = ((int)value).Convert(BreathState.None);
                    // The event is raised only when the state differs from the last one reported.
                    if (breathState != lastBreathState)
                    {
                        lastBreathState = breathState;
                        OnBreathStateChanged(breathState);
                    }
                    break;
                // The device's reply to a venturi-size set is accepted and ignored.
                case PeldeTixDeviceCommandType.VM_BLE_SET_VENTURI_SIZE:
                    break;
            }
        }

        public override byte[] PrepCommand(PeldeTixDeviceCommandType command, ushort value = 0)
        {
            // Values above 255 are clamped before narrowing, so 300 is sent as 255 instead of
            // wrapping to 44.
            if(value > byte.MaxValue) value = byte.MaxValue;
            return new byte[] { (byte)command, (byte)value };
        }

        public override void SendInitialConnectionCommands(PeldeTixSettings settings)
        {
            // Send pre-init commands
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_VENTURI_SIZE, (ushort)settings.VenturiSize);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_DEPRECATED_1, 0);
            // IdleTimeoutMode is cast to byte here, while VenturiSize above is cast to ushort.
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_IDLE_TIMEOUT_MODE, (byte)settings.IdleTimeoutMode);

            // Send Poll state
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_STATE, 0);
        }

        /// <summary>
        /// Returns without sending any command.
        /// </summary>
        public override void StartSyringeCalibration(int breathCount, float goalVolume)
        {
            // Currently not supported
        }
    }
}
