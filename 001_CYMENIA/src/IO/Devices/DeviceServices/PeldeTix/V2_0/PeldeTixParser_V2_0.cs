/*
 * Turns Bluetooth notifications from a PeldeTix device into measurement batches, calibration
 * metrics and device-state events, and builds the 4-byte command frames sent back to it.
 * OnHandleValue dispatches on the characteristic type. Ventilatory, gas-exchange and environment
 * packets each raise their own batch. The ventilatory batch sets the elapsed time that the other
 * two reuse, and each environment packet also adds RER, ventilatory equivalents and calories when
 * all three cached readings are present. Command frames go through ReceiveCommand, which updates
 * base-class state and diagnostics. Outgoing calls pass through SendCommand to the handler, and
 * SendInitialConnectionCommands pushes stored settings before querying device status.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.Core;
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.Services.Memfault;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V2_0
{
    /// <summary>
    /// Parser for the 2.0 protocol; it keeps the latest reading of each measurement kind across
    /// notifications so that later packets can combine them.
    /// </summary>
    public class PeldeTixParser_V2_0 : PeldeTixParserBase
    {
        /// <summary>
        /// Taken from the most recent ventilatory batch; gas-exchange and environment batches reuse
        /// it so their points share that time. It stays at TimeSpan.Zero until the first
        /// ventilatory packet is parsed.
        /// </summary>
        private TimeSpan elapsedTimeDuringVentilatoryMeasurement;
        /// <summary>
        /// Set to null when a packet of its kind fails to parse, which blocks the derived
        /// calculations until a good packet of that kind arrives again.
        /// </summary>
        private VmVentilatoryMeasureV2_0 latestVentilatoryMeasurement;
        private VmGasExchangeMeasureV2_0 latestGasExchangeMeasurement;
        private VmEnvironmentMeasureV2_0 latestEnvironmentMeasurement;
        /// <summary>
        /// Used only to drop repeated breath-state notifications. Because it starts at None, a
        /// first report of None raises no event.
        /// </summary>
        private BreathState lastBreathState = BreathState.None;
        /// <summary>
        /// Seeded from the device's GET_MEMFAULT_PACKET_RX reply and incremented after each
        /// accepted upload. Being a ushort, it wraps from 65535 to 0.
        /// </summary>
        private ushort memfaultPacketCount;

        public PeldeTixParser_V2_0(PeldeTixHandler handler) : base(handler) { }

        public override MeasurementType[] GetMeasurementTypes()
        {
            // Returns the shared O2-and-CO2 type set from the base class.
            return measurementTypesO2AndCO2Only;
        }

        /// <summary>
        /// athleteWeight is used only by the gas-exchange parse; every other characteristic ignores
        /// it.
        /// </summary>
        public override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data, float athleteWeight)
        {
            switch (dataType)
            {
                case BluetoothCharacteristicType.PeldeTixCommunicationOut:
                    // Any communication frame that is not exactly 4 bytes is dropped without a log
                    // entry.
                    if (data.Length == 4)
                    {
                        // Command from a PeldeTix device
                        var cmd = EnumUtil.Convert((data[0] | (data[1] << 8)), PeldeTixDeviceCommandType.VM_BLE_UNKNOWN_RESPONSE);
                        // Frames are little-endian: bytes 0–1 hold the command id and bytes 2–3
                        // the value. For example, {0x05, 0x00, 0x34, 0x12} gives value 0x1234 =
                        // 4660. Unknown ids become VM_BLE_UNKNOWN_RESPONSE, which ReceiveCommand
                        // has no case for.
                        var val = data[2] | (data[3] << 8);
                        // Two bytes combine to at most 0xFFFF, so the cast to ushort loses
                        // nothing.
                        ReceiveCommand(cmd, (ushort)val);
                        break;
                    }
                    break;

                case BluetoothCharacteristicType.PeldeTixVentilatory:
                    {
                        VmVentilatoryMeasureV2_0 measurement;
                        // On a failed parse only this cache is cleared; the other two keep their
                        // last values.
                        if (!VmVentilatoryMeasureV2_0.TryParse(data, out measurement))
                        {
                            this.latestVentilatoryMeasurement = null;
                            break;
                        }

                        // cache the latest. Don't handle calculated values until all three are received. Trigger on the environment processed event.
                        this.latestVentilatoryMeasurement = measurement;

                        // fire datapoints for components those don't require calculations.
                        var vm = this.CreateMeasurementBatch(TimeSpan.Zero);
                        // The batch was created with a zero offset, and its resulting time becomes
                        // the offset for the next gas-exchange and environment batches.
                        elapsedTimeDuringVentilatoryMeasurement = vm.Time;
                        // Rf, Tv and Ve are recorded as parsed, without combining them with other
                        // readings.
                        vm.Add(MeasurementType.RespiratoryFrequency, ValueForRecording(latestVentilatoryMeasurement.Rf));
                        vm.Add(MeasurementType.TidalVolume, ValueForRecording(latestVentilatoryMeasurement.Tv));
                        vm.Add(MeasurementType.Ventilation, ValueForRecording(latestVentilatoryMeasurement.Ve));
                        RaiseMeasurementReceived(vm);

                        break;
                    }

                case BluetoothCharacteristicType.PeldeTixGasExchange:
                    {
                        VmGasExchangeMeasureV2_0 measurement;
                        // The weight is passed into the parse, so the by-weight values below come
                        // from the parsed measurement and not from this method.
                        if (!VmGasExchangeMeasureV2_0.TryParse(data, athleteWeight, out measurement))
                        {
                            this.latestGasExchangeMeasurement = null;
                            break;
                        }

                        // cache the latest. Don't handle calculated values until all three are received. Trigger on the environment processed event.
                        this.latestGasExchangeMeasurement = measurement;

                        // fire datapoints for components those don't require calculations.
                        var vm = this.CreateMeasurementBatch(this.elapsedTimeDuringVentilatoryMeasurement);
                        vm.Add(MeasurementType.FractionOfExpiredOxygen, ValueForRecording(latestGasExchangeMeasurement.FeO2));
                        vm.Add(MeasurementType.FractionOfExpiredCO2, ValueForRecording(latestGasExchangeMeasurement.FeCO2));
                        vm.Add(MeasurementType.OxygenConsumption, ValueForRecording(latestGasExchangeMeasurement.VO2));
                        vm.Add(MeasurementType.CarbonDioxideProduction, ValueForRecording(latestGasExchangeMeasurement.VCO2));
                        // VO2ByWeight and VCO2ByWeight are the per-weight figures produced during
                        // TryParse from athleteWeight.
                        vm.Add(MeasurementType.OxygenConsumptionByWeight, ValueForRecording(latestGasExchangeMeasurement.VO2ByWeight));
                        vm.Add(MeasurementType.CarbonDioxideProductionByWeight, ValueForRecording(latestGasExchangeMeasurement.VCO2ByWeight));
                        RaiseMeasurementReceived(vm);

                        break;
                    }

                case BluetoothCharacteristicType.PeldeTixEnvironment:
                    {
                        VmEnvironmentMeasureV2_0 measurement;
                        if (!VmEnvironmentMeasureV2_0.TryParse(data, out measurement))
                        {
                            this.latestEnvironmentMeasurement = null;
                            break;
                        }

                        // cache the latest. if all available, perform special environment calculations
                        this.latestEnvironmentMeasurement = measurement;

                        // fire datapoints for components those don't require calculations.
                        var vm = this.CreateMeasurementBatch(elapsedTimeDuringVentilatoryMeasurement);
                        // Pressure, temperature and humidity are recorded directly, whether or not
                        // the derived values below can be computed.
                        vm.Add(MeasurementType.AmbientPressure, ValueForRecording(latestEnvironmentMeasurement.Pressure));
                        vm.Add(MeasurementType.FlowSensorTemp, ValueForRecording(latestEnvironmentMeasurement.Temperature));
                        vm.Add(MeasurementType.OxygenSensorHumidity, ValueForRecording(latestEnvironmentMeasurement.Humidity));

                        // Derived values need a cached ventilatory reading, a cached gas-exchange
                        // reading and a gas exchange flagged within range. The cached readings may
                        // come from earlier notifications, because only a failed parse of their
                        // own kind clears them.
                        if (latestVentilatoryMeasurement != null && latestGasExchangeMeasurement != null && latestEnvironmentMeasurement != null && this.latestGasExchangeMeasurement.IsDataWithinRange)
                        {
                            // calculations
                            CalculateRER(vm, latestGasExchangeMeasurement.VO2, latestGasExchangeMeasurement.VCO2);
                            // The O2 and CO2 equivalents receive Rf and Tv rather than the parsed
                            // Ve, so the helpers get breathing data as frequency and volume.
                            CalculateEqO2(vm, latestVentilatoryMeasurement.Rf, latestVentilatoryMeasurement.Tv, latestGasExchangeMeasurement.VO2);
                            CalculateEqCO2(vm, latestVentilatoryMeasurement.Rf, latestVentilatoryMeasurement.Tv, latestGasExchangeMeasurement.VCO2);
                            CalculateCalories(vm, latestGasExchangeMeasurement.VO2, latestGasExchangeMeasurement.VCO2);
                        }

                        // The batch is raised even when the calculations were skipped, so
                        // environment values are never held back.
                        RaiseMeasurementReceived(vm);

                        break;
                    }

                case BluetoothCharacteristicType.PeldeTixGasCalbiration:
                    {
                        VmGasCalibrationMeasureV2_0 measurement;
                        // An unparseable calibration packet is dropped without clearing any cached
                        // state or logging.
                        if (!VmGasCalibrationMeasureV2_0.TryParse(data, out measurement)) break;

                        switch (measurement.GasCalibrationType)
                        {
                            // Calibration types other than ambient and tank fall through with no
                            // effect.
                            case VmGasCalibrationType.VM_CALIBRATION_TYPE_AMBIENT:
                                {
                                    // Ambient calibration fills only the sensor's pressure,
                                    // temperature and humidity. The ADC coefficient and the O2
                                    // thermistor are sent as 0.
                                    GasCalibrationMetrics metrics = new GasCalibrationMetrics(
                                        adcValue: 1500.0,     // Just put a valid value for O2 and CO2 calibration
                                        adcCoefficient: 0.0,
                                        pressure: measurement.Pressure,     // Pressure which is actually measured by sensor
                                        temperature: measurement.Temperature,
                                        o2Thermistor: 0.0,
                                        humidity: measurement.Humidity);
                                    // The base class receives the metrics built from the sensor's
                                    // pressure, temperature and humidity, with the fixed ADC value
                                    // shown above.
                                    this.OnGasCalibrationChanged(metrics);

                                    this.RecordDeviceDiagnostics(measurement.ToString());
                                }
                                break;
                            // Tank calibration forwards only the device's validity flag; no gas
                            // values come from this packet.
                            case VmGasCalibrationType.VM_CALIBRATION_TYPE_TANK:
                                {
                                    TankCalibrationMetrics metrics = new TankCalibrationMetrics(measurement.IsValid);
                                    this.OnTankCalibrationChanged(metrics);

                                    this.RecordDeviceDiagnostics(measurement.ToString());
                                }
                                break;
                        }
                        break;
                    }

                case BluetoothCharacteristicType.PeldeTixFlowCalbiration:
                    {
                        VmSyringeCalibrationMeasureV2_0 measurement;
                        // A failed syringe parse is ignored without a diagnostic entry.
                        if (!VmSyringeCalibrationMeasureV2_0.TryParse(data, out measurement))
                        {
                            break;
                        }

                        // Each field of the parsed syringe result, including the venturi size, is
                        // copied into the metrics passed to the base class.
                        SyringeCalibrationMetrics metrics = new SyringeCalibrationMetrics(
                            goalVolume: measurement.GoalVolume,
                            mean: measurement.Mean,
                            stdDev: measurement.StdDev,
                            max: measurement.Max,
                            min: measurement.Min,
                            breathCount: measurement.BreathCount,
                            venturiSize: measurement.VenturiSize);
                        this.OnSyringeCalibrationChanged(metrics);

                        // The parsed measurement's text form is written to device diagnostics
                        // after the base class has been notified.
                        this.RecordDeviceDiagnostics(measurement.ToString());
                    }
                    break;

                case BluetoothCharacteristicType.VO2MemfaultData:
                    // received some coredump data. This data blob is passed along to the
                    // memfault service; once it is accepted, the device is told how many
                    // packets have been received.
                    var memfaultService = DefaultServiceLocator.Get<MemfaultService>();

                    MemfaultPacket mfPacket;
                    // Parsing uses the device serial number and the current packet count, so the
                    // count must be seeded from the device before packets are meaningful.
                    if (!memfaultService.TryParse(
                          bytes: data,
                          serialNumber: _handler.Device.Information.SerialNumber,
                          tracePacketCount: memfaultPacketCount,
                          packet: out mfPacket))
                    {
                        break;
                    }

                    // The upload runs on a background thread. The counter advances only after
                    // AddAsync accepts the packet, and the device is then told the new count. A
                    // rejected packet leaves the count unchanged and sends nothing.
                    ThreadHelper.RunOnBackgroundThread(async () =>
                    {
                        var isValid = await memfaultService.AddAsync(mfPacket);
                        if (isValid)
                        {
                            memfaultPacketCount++;
                            // The value sent is the count after the increment, so it matches the
                            // number of packets accepted so far.
                            this.SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_MEMFAULT_PACKET_RX, memfaultPacketCount);
                        }
                    } );
                    break;
            }
        }

        /// <summary>
        /// Applies one decoded command from the device; command types with no case here are
        /// ignored.
        /// </summary>
        void ReceiveCommand(PeldeTixDeviceCommandType commandType, ushort value)
        {
            switch (commandType)
            {
                case PeldeTixDeviceCommandType.VM_BLE_SET_STATE:
                case PeldeTixDeviceCommandType.VM_BLE_GET_STATE:
                    {
                        // determine state and notify
                        var state = PeldeTixDeviceState.Idle;
                        // Only the low byte carries the state, so a value of 0x0103 decodes from
                        // 3. Unknown states fall back to Idle.
                        state = EnumUtil.Convert(value & 0xFF, PeldeTixDeviceState.Idle);

                        // we always want to see progress, until we're calibrating again.
                        switch (state)
                        {
                            // While calibrating (either kind), the progress keeps climbing; any
                            // other state resets it to 0.
                            case PeldeTixDeviceState.Calibrating:
                            case PeldeTixDeviceState.CalibrateTank:
                                break;
                            default:
                                this.GasCalibInfo.CalibrationProgress = 0;
                                break;
                        }

                        this.RecordDeviceDiagnostics(String.Format("state:{0}", state));
                        // The state change is raised before the gas and flow notifications so that
                        // those notifications see the new state.
                        this.OnStateChanged(state);
                        this.NotifyUpdateGasCalibrationState();
                        this.NotifyUpdateFlowCalibrationState();
                    }
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_GET_CALIB_PROGRESS:
                    // The raw value becomes the progress with no scaling or range check.
                    this.GasCalibInfo.CalibrationProgress = value;
                    this.NotifyUpdateGasCalibrationState();
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_GET_VENTURI_SIZE:
                    {
                        // update venturi
                        var venturi = EnumUtil.Convert(value, VO2VenturiSize.Medium);
                        // An unknown size maps to Medium.
                        this.OnVenturiSizeChanged(venturi);
                        // The diagnostic records the value after mapping, so an unknown raw value
                        // shows up as Medium.
                        this.RecordDeviceDiagnostics(String.Format("ventureSize:{0}", venturi));
                        break;
                    }

                case PeldeTixDeviceCommandType.VM_BLE_GET_IDLE_TIMEOUT_MODE:
                    {
                        // update idle timeout mode
                        var idleTimeout = EnumUtil.Convert(value, VO2IdleTimeoutModes.Disabled);
                        // Unknown idle-timeout values fall back to Disabled.
                        this.OnIdleTimeoutModeChanged(idleTimeout);
                        break;
                    }

                // The raw 16-bit error code is passed on unchanged.
                case PeldeTixDeviceCommandType.VM_BLE_ERROR:
                    // Error received from device, this needs to be alerted to the user.
                    this.RaiseDeviceErrorReceived(value);
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_GET_SYRINGE_PROGRESS:
                    {
                        // update progress
                        var currentBreaths = (byte)value;
                        // The low byte is the breaths done and the high byte the goal. 0x0A05
                        // gives 5 of 10, so progress is 0.5, which rounds to 50. A goal of 0 gives
                        // 0, and a count above its goal is clamped to 100.
                        var goalBreaths = value >> 8;
                        double progress = goalBreaths == 0 ? 0 : currentBreaths / (double)goalBreaths;
                        progress = Math.Round(progress * 100);
                        progress = Math.Min(Math.Max(progress, 0), 100);
                        this.OnSyringeProgressChanged((float)progress);
                        this.NotifyUpdateFlowCalibrationState();

                        this.RecordDeviceDiagnostics(String.Format("syringeProgress:{0} breaths:{1} total:{2}", progress, currentBreaths, goalBreaths));
                    }
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_GET_MASK_SIZE:
                    {
                        // An unknown value falls back to Medium.
                        VO2MaskSize maskSize = EnumUtil.Convert(value, VO2MaskSize.Medium);
                        this.OnMaskSizeChanged(maskSize);

                        this.RecordDeviceDiagnostics($"maskSize:{maskSize}");
                    }
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_BREATH_STATE_CHANGED:
                    {
                        var state = EnumUtil.Convert(value, BreathState.None);
                        // Repeated reports of the same breath state are dropped, so listeners see
                        // only transitions.
                        if (state == this.lastBreathState)
                            break;

                        this.lastBreathState = state;
                        this.OnBreathStateChanged(state);
                    }
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_GET_SYRINGE_BREATH_COUNT:
                    {
                        var value1 = value;
                        // Counts from 2 to 25 inclusive are accepted; others are only logged.
                        if (value1 > 25 || value1 < 2)
                        {
                            this.RecordDeviceDiagnostics($"VM Syringe.BreathCount out of range: {value1}");
                            break;
                        }

                        this.OnSyringeBreathCountChanged(value1);
                    }
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_GET_SYRINGE_VOLUME:
                    {
                        // The device sends thousandths, so 3000 becomes 3.0. Anything above 25000
                        // (up to 65.535) is rejected as out of range.
                        var value1 = value / 1000f;
                        if (float.IsNaN(value1) || value1 < 0 || value1 > 25)
                        {
                            this.RecordDeviceDiagnostics($"VM Syringe.Volume out of range: {value1}");
                            break;
                        }

                        this.OnSyringeVolumeChanged(value1);
                    }
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_GET_SYRINGE_FLAGS:
                    {
                        // The raw value is cast directly to the flags enum, so unknown bits are
                        // kept.
                        var flag = (VO2SyringeVenturiFlags)value;
                        this.OnSyringeFlagsChanged(flag);
                        this.NotifyUpdateFlowCalibrationState();
                    }
                    break;

                // This reply seeds the counter that later memfault parses and acknowledgements
                // build on.
                case PeldeTixDeviceCommandType.VM_BLE_GET_MEMFAULT_PACKET_RX:
                    {
                        // hold onto last memfault packet id so we can start at next number
                        this.memfaultPacketCount = value;
                    }
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_GET_CALIB_TANK_PRESSURE:
                    // The raw tank pressure is passed on without scaling.
                    OnTankPressureChanged(value);
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_GET_CALIB_TANK_STATUS:
                    // Unknown tank statuses map to None.
                    var tankState = EnumUtil.Convert(value, TankCalibrationState.None);
                    OnTankStateChanged(tankState);
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_SET_VOLUME_CALC_MODE:
                case PeldeTixDeviceCommandType.VM_BLE_GET_VOLUME_CALC_MODE:
                    {
                        this.RecordDeviceDiagnostics($"reportingMode: {value}");
                        // Logged before conversion, so an unknown value is still recorded raw even
                        // though it maps to OnPerson.
                        var mode = EnumUtil.Convert(value, VO2ReportingMode.OnPerson);
                        // Reached both on the device's reply to a set and on a get, so either path
                        // updates the reporting mode.
                        OnReportingModeChanged(mode);
                    }
                    break;
            }
        }


        // These methods are called when we're sending commands to the BLE device
        //  Methods are overriden from base class to handle sending commands to BLE.
        protected override void SendCommand(PeldeTixDeviceCommandType command, ushort value = 0)
        {
            // All outgoing commands go through the handler, which is expected to frame them with
            // PrepCommand.
            _handler.SendCommand(command, value);
        }

        public override byte[] PrepCommand(PeldeTixDeviceCommandType command, ushort value = 0)
        {
            var cmd = (ushort)command;
            // Mirrors the inbound layout. Command 0x0102 with value 500 (0x01F4) becomes {0x02,
            // 0x01, 0xF4, 0x01}.
            return new[] { (byte)cmd, (byte)(cmd >> 8), (byte)(value), (byte)(value >> 8) };
        }

        public override void SendInitialConnectionCommands(PeldeTixSettings settings)
        {
            // Settings are pushed to the device before any state is queried, so the replies
            // reflect the new settings.
            SetVenturiSize(settings.VenturiSize);
            SetMaskSize(settings.MaskSize);
            SetIdleTimeoutMode(settings.IdleTimeoutMode);
            SetSyringeBreathCount(settings.SyringeBreathCount);
            SetSyringeGoalVolume(settings.SyringeGoalVolume);

            // The reporting mode is sent only to device versions that support it.
            if (PeldeTixDeviceVersionHelper.SupportsReportingMode(this._handler.DeviceVersion))
            {
                SetReportingMode(settings.ReportingMode);
            }

            // The clock is set before the state and calibration queries.
            SetUtcTime(DateTime.UtcNow);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_STATE);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_GAS_CALIBRATION_INFO);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_SYRINGE_PROGRESS);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_SYRINGE_FLAGS);

            // The memfault count query comes before the packet request, so the counter is seeded
            // before packets start to arrive.
            if (PeldeTixDeviceVersionHelper.SupportsMemfaultReporting(this._handler.DeviceVersion))
            {
                SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_MEMFAULT_PACKET_RX);
                SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_MEMFAULT_PACKETS);
            }

            // After connection, always enable VCO2 measurements.
            var config = ConfigurationManager.Current;
            // With no current configuration loaded, the VCO2 setting is left alone.
            if (config != null)
            {
                config.VCO2MeasurementsEnabled = true;
                var task = ConfigurationManager.SaveAsync();
                // The save is not awaited; the connection sequence does not wait for it to finish.
                ThreadHelper.Forget(task);
            }
        }

        public override void StartRecording()
        {
            // Recording starts only by setting the device state; no local state changes here.
            SetState(PeldeTixDeviceState.Recording);
        }

        public override void StartSyringeCalibration(Int32 breathCount, float goalVolume)
        {
            // The breath count and volume are sent before the state change so the device has them
            // when flow calibration begins.
            this.SetSyringeBreathCount(breathCount);
            this.SetSyringeGoalVolume(goalVolume);
            this.SetState(PeldeTixDeviceState.CalibrateFlowSensor);
        }

        public override void SetSyringeGoalVolume(float volume)
        {
            // The float volume is converted to its 16-bit wire form by the syringe measurement
            // type.
            var txValue = VmSyringeCalibrationMeasureV2_0.PrepareSyringeVolumeForTx(volume);
            this.SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_SYRINGE_VOLUME, txValue);
        }

        public void SetUtcTime(DateTime dt)
        {
            // The 32-bit value is split into two 16-bit halves: 0x65A1B2C3 gives upper 0x65A1 and
            // lower 0xB2C3. The upper half is sent first.
            var ms = VmBmd350UtcTime.UTCToUnix(dt);
            var upperTime = (ushort)((ms & 0x0FFFF0000) >> 16);
            var lowerTime = (ushort)(ms & 0x0000FFFFu);

            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_UTC_TIME_UPPER, upperTime);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_UTC_TIME_LOWER, lowerTime);
        }

        public override void StartTankCalibration(double o2Percent, double co2Percent)
        {
            // Each percentage is sent as two values: the whole part and the hundredths.
            byte lower, upper;
            // For example, 20.95 percent is sent as upper 20 and lower 95.
            GetBytesFromDecimal(o2Percent, out lower, out upper, minValue: 0, maxValue: 100);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_CALIB_TANK_O2_LOWER, lower);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_CALIB_TANK_O2_UPPER, upper);

            GetBytesFromDecimal(co2Percent, out lower, out upper, minValue: 0, maxValue: 100);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_CALIB_TANK_CO2_LOWER, lower);
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_CALIB_TANK_CO2_UPPER, upper);

            // The tank state is set only after both gas percentages have been sent.
            SetState(PeldeTixDeviceState.CalibrateTank);
        }

        public override void RequestGasTankRecalibration()
        {
            // The state is changed without resending gas percentages, so the device reuses the
            // values it already has.
            SetState(PeldeTixDeviceState.CalibrateTank);
        }

        public override void RequestTankValues()
        {
            // Only the status is requested; the reply arrives through ReceiveCommand as
            // GET_CALIB_TANK_STATUS.
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_CALIB_TANK_STATUS);
        }


        /// <summary>
        /// The value is clamped and then rounded to two places. 20.946 becomes 20.95, giving lower
        /// 95 and upper 20. 150 clamps to 100, giving lower 0 and upper 100. Negative input clamps
        /// to 0.
        /// </summary>
        private static void GetBytesFromDecimal(double value, out byte lower, out byte upper, double minValue = 0.0, double maxValue = 100.00)
        {
            // Clamp to min/max
            value = Math.Max(Math.Min(maxValue, value), minValue);

            // Two decimal places is all we care about
            value = Math.Round(value, 2);

            // "upper" byte gets the whole part, "lower" gets the two decimal digits
            lower = (byte)Math.Round((value - (Int32)value) * 100);
            // The cast truncates to the whole part, and after clamping it is at most 100, so it
            // fits in a byte.
            upper = (byte)value;
        }


        /// <summary>
        /// A single static log instance, shared by all parser instances and tagged with the class
        /// name.
        /// </summary>
        static TaggedLog LOG = new TaggedLog("PeldeTixParser_V2_0");
    }
}
