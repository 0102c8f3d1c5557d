/*
 * Drives a Bluetooth fitness machine through its FTMS service. Incoming notifications arrive in
 * OnHandleValue, which turns status, range, feature and per-machine data packets into device
 * values, capability flags and measurement batches. Outgoing commands go through
 * SendControlCommandAsync, which writes a payload to the control point and waits for its reply
 * over a read/write context created once that characteristic is discovered. HasControl is shared
 * state: recording and target-power calls request control whenever it is not Success, and a
 * lost-permission status or a refused control request sets it to Failed so the next call asks
 * again. Targets and ranges live in the device's value store, where NaN or RangeValue.InValid
 * means not yet known.
 */
using System;
namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.Threading;
using CYMENIA.Util;
using CYMENIA.Util.IO;

public class FitnessMachineHandler : BaseBluetoothHandler<FitnessMachineSettings>, IFitnessMachineHandler
{
    /// <summary>
    /// Wait made once, before the first command the handler sends; see _serviceReady.
    /// </summary>
    static readonly TimeSpan SEND_DELAY = TimeSpan.FromMilliseconds(200);
    IBluetoothCharacteristic _controlCharacteristic;
    BluetoothSynchronizedReadWriteContext _controlContext;
    /// <summary>
    /// Its token is given to each BluetoothSynchronizedReadWriteContext created when the control
    /// point is discovered.
    /// </summary>
    private CancellationTokenSource _contextCancelSource = new CancellationTokenSource();
    /// <summary>
    /// Becomes true after the first command has waited SEND_DELAY, so later commands skip the wait.
    /// </summary>
    bool _serviceReady;
    /// <summary>
    /// Keeps the spin-down alert from being shown again for repeated SpinDownRequested
    /// notifications; any other spin-down status or a Reset status clears it.
    /// </summary>
    bool _spinDownRequested;
    /// <summary>
    /// Backing field for HasControl; write it through the property so the device value stays in
    /// step.
    /// </summary>
    FTMSControlState _hasControl;

    public FitnessMachineHandler(
        IBluetoothDevice device,
        IBluetoothService serviceInstance)
        : base("FTMS Trainer", device, serviceInstance, false,
            new BluetoothCharacteristicType[]
            {
                BluetoothCharacteristicType.FitnessMachineStatus,
                BluetoothCharacteristicType.IndoorBikeData,
                BluetoothCharacteristicType.RowerData,
                BluetoothCharacteristicType.TreadmillData,
                BluetoothCharacteristicType.CrossTrainerData,
                BluetoothCharacteristicType.StepClimberData,
                BluetoothCharacteristicType.StairClimberData,
                BluetoothCharacteristicType.FitnessMachineControlPoint,
                BluetoothCharacteristicType.FitnessMachineFeature,
                BluetoothCharacteristicType.SupportedResistanceLevelRange,
                BluetoothCharacteristicType.SupportedPowerRange,
                BluetoothCharacteristicType.SupportedSpeedRange,
                BluetoothCharacteristicType.SupportedInclinationRange
            })
    {


        // Set through the property so the device value store also holds Uninitialized from the
        // start.
        HasControl = FTMSControlState.Uninitialized;

        // All capability flags start false and are turned on by the Feature characteristic or by
        // the first data packet that carries each field.
        HasPowerMeasurement = false;
        HasSpeedMeasurement = false;
        HasCadenceMeasurement = false;
        HasHeartRateMeasurement = false;
        HasInclinationMeasurement = false;

        CanSetTargetPower = false;
        CanSetTargetSpeed = false;
        CanSetTargetInclination = false;
    }

    /// <summary>
    /// Lists the measurements the handler will actually record: a type appears only if the machine
    /// reports it and the matching Record setting is on, in the fixed order power, speed, cadence,
    /// heart rate, inclination. For example, a bike with power and cadence but RecordCadence off
    /// yields only CyclingPower.
    /// </summary>
    public override MeasurementType[] MeasurementTypes
    {
        get
        {
            var types = new List<MeasurementType>();

            if (HasPowerMeasurement && Settings.RecordPower)
            {
                types.Add(MeasurementType.CyclingPower);
            }

            if (HasSpeedMeasurement && Settings.RecordSpeed)
            {
                types.Add(MeasurementType.Speed);
            }

            if (HasCadenceMeasurement && Settings.RecordCadence)
            {
                types.Add(MeasurementType.Cadence);
            }

            if (HasHeartRateMeasurement && Settings.RecordHeartRate)
            {
                types.Add(MeasurementType.HeartRate);
            }

            if (HasInclinationMeasurement && Settings.RecordInclination)
            {
                types.Add(MeasurementType.Inclination);
            }

            return types.ToArray();
        }
    }

    /// <summary>
    /// Uses the same checks and order as MeasurementTypes but ignores Settings, so it lists every
    /// type the machine has shown it can supply.
    /// </summary>
    public MeasurementType[] AvailableMeasurementTypes
    {
        get
        {
            var types = new List<MeasurementType>();

            if (HasPowerMeasurement)
            {
                types.Add(MeasurementType.CyclingPower);
            }

            if (HasSpeedMeasurement)
            {
                types.Add(MeasurementType.Speed);
            }

            if (HasCadenceMeasurement)
            {
                types.Add(MeasurementType.Cadence);
            }

            if (HasHeartRateMeasurement)
            {
                types.Add(MeasurementType.HeartRate);
            }

            if (HasInclinationMeasurement)
            {
                types.Add(MeasurementType.Inclination);
            }

            return types.ToArray();
        }
    }

    /// <summary>
    /// Every write is mirrored into the device value store as an int under the HasControl key, so
    /// code reading device values sees the current state.
    /// </summary>
    public FTMSControlState HasControl
    {
        get => _hasControl;
        private set
        {
            _hasControl = value;
            Device.SetDeviceValue("HasControl", (int)value);
        }
    }

    public float TargetPower
    {
        // NaN means no target is known; it is the default before any set or status notification,
        // and a Reset status restores it.
        get => Device.GetDeviceValue("TargetPower", float.NaN);
        private set => Device.SetDeviceValue("TargetPower", value);
    }

    public float TargetSpeed
    {
        get => Device.GetDeviceValue("TargetSpeed", float.NaN);
        private set => Device.SetDeviceValue("TargetSpeed", value);
    }

    public RangeValue PowerRange
    {
        // InValid (0 to int.MaxValue) is returned by this and the other range properties until the
        // matching supported-range characteristic has been read.
        get => Device.GetDeviceValue("PowerRange", RangeValue.InValid);
        private set => Device.SetDeviceValue("PowerRange", value);
    }

    public RangeValue SpeedRange
    {
        get => Device.GetDeviceValue("SpeedRange", RangeValue.InValid);
        private set => Device.SetDeviceValue("SpeedRange", value);
    }

    public RangeValue ResistanceLevelRange
    {
        get => Device.GetDeviceValue("ResistanceLevelRange", RangeValue.InValid);
        private set => Device.SetDeviceValue("ResistanceLevelRange", value);
    }

    public RangeValue InclinationRange
    {
        get => Device.GetDeviceValue("InclinationRange", RangeValue.InValid);
        private set => Device.SetDeviceValue("InclinationRange", value);
    }

    public bool HasPowerMeasurement { get; private set; }

    public bool HasSpeedMeasurement { get; private set; }

    public bool HasCadenceMeasurement { get; private set; }

    public bool HasHeartRateMeasurement { get; private set; }

    public bool HasInclinationMeasurement { get; private set; }

    /// <summary>
    /// Set only from the target flags of the Feature characteristic.
    /// </summary>
    public bool CanSetTargetPower { get; private set; }

    public bool CanSetTargetSpeed { get; private set; }

    public bool CanSetTargetInclination { get; private set; }

    /// <summary>
    /// Requests control first when it is not already held, then sends the target-power command;
    /// TargetPower is stored only after the machine answers Succeeded. Returns false when control
    /// cannot be obtained, the control point is not yet discovered, a step times out or the machine
    /// refuses.
    /// </summary>
    public async Task<bool> SetTargetPowerAsync(float power)
    {
        if (HasControl != FTMSControlState.Success)
        {
            await RequestControlAsync();
        }

        if (HasControl == FTMSControlState.Success)
        {
            if (await SendControlCommandAsync(new FitnessMachineSetTargetPowerCommand(power)))
            {
                TargetPower = power;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Writes one command and waits for its reply on the control point, returning true only for a
    /// Succeeded result. The write and the reply each have their own 5 second limit, so a silent
    /// machine can take up to 10 seconds. Timeouts, refusals and exceptions are logged and reported
    /// as false rather than thrown.
    /// </summary>
    async Task<bool> SendControlCommandAsync(FitnessMachineControlCommand command)
    {
        // The context exists only after the control point characteristic has been discovered;
        // before that, every command fails at once.
        if (_controlContext == null)
        {
            return false;
        }

        // The first command blocks for SEND_DELAY once; later commands go straight to the write.
        if (!_serviceReady)
        {
            Task.Delay(SEND_DELAY).Wait();

            _serviceReady = true;
        }

        var _cancelToken = new CancellationTokenSource();

        var request = command.GetPayload();

        try
        {
            // The reply wait is set up before the write is awaited, so a reply that arrives as
            // soon as the write finishes can still be caught.
            using var writeOp = _controlContext.WriteValue(request);

            using var responseOp = _controlContext.WaitForValue();

            if (await ThreadHelper.TimeoutAfter(writeOp.Task, TimeSpan.FromSeconds(5), _cancelToken.Token) !=
                TaskResponse.Success)
            {
                Log.Warning("FTMS failed send write timeout");
                return false;
            }

            if (await ThreadHelper.TimeoutAfter(responseOp.Task, TimeSpan.FromSeconds(5), _cancelToken.Token) !=
                TaskResponse.Success)
            {
                Log.Warning("FTMS failed send read timeout");
                return false;
            }

            // The parsed reply's result code alone decides the return value.
            var response = FitnessMachineControlResponse.Parse(responseOp.Value);



            if (response.Result == FitnessMachineControlResponseResult.Succeeded)
            {
                return true;
            }

            Log.Warning($"FTMS failed request: {response.Result}");

            return false;
        }
        catch (Exception exception)
        {
            Log.Error($"FTMS send command failed: {exception.Message}", exception);

            return false;
        }
    }

    /// <summary>
    /// Returns true whenever the base start succeeds. Failing to get control or to start the
    /// machine session does not fail recording; it only means the StartResume command is not sent.
    /// </summary>
    public override async Task<bool> StartRecordingAsync()
    {
        if (await base.StartRecordingAsync())
        {
            if (HasControl != FTMSControlState.Success)
            {
                await RequestControlAsync();
            }

            if (HasControl == FTMSControlState.Success)
            {
                await StartTrainerSessionAsync();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Same shape as StartRecordingAsync, but sends a Stop command once recording has stopped,
    /// requesting control again if it was lost.
    /// </summary>
    public override async Task<bool> StopRecordingAsync()
    {
        if (await base.StopRecordingAsync())
        {
            if (HasControl != FTMSControlState.Success)
            {
                await RequestControlAsync();
            }

            if (HasControl == FTMSControlState.Success)
            {
                await StopTrainerSessionAsync();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Stops base recording the same way as StopRecordingAsync, but sends the StopPause command
    /// with the Paused parameter instead of Stop, so the machine session is paused rather than
    /// ended.
    /// </summary>
    public async Task<bool> PauseRecordingAsync()
    {
        if (await base.StopRecordingAsync())
        {
            if (HasControl != FTMSControlState.Success)
            {
                await RequestControlAsync();
            }

            if (HasControl == FTMSControlState.Success)
            {
                await PauseTrainerSessionAsync();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Sends the request-control command and records the outcome in HasControl, which callers check
    /// instead of the return value. After success it waits 500 ms before returning, so the caller's
    /// next command follows after a gap.
    /// </summary>
    async Task<bool> RequestControlAsync() 
    {
        if (!await SendControlCommandAsync(new FitnessMachineControlCommand(FitnessMachineControlCode.ReqeustControl)))
        {
            HasControl =  FTMSControlState.Failed;
            return false;
        }

        HasControl = FTMSControlState.Success;

        await Task.Delay(500);

        return true;
    }

    async Task<bool> StartTrainerSessionAsync()
    {
        return await SendControlCommandAsync(new FitnessMachineControlCommand(FitnessMachineControlCode.StartResume));
    }

    async Task<bool> StopTrainerSessionAsync()
    {
        return await SendControlCommandAsync(new FitnessMachineStopCommand());
    }

    async Task<bool> PauseTrainerSessionAsync()
    {
        return await SendControlCommandAsync(new FitnessMachinePauseCommand());
    }

    /// <summary>
    /// Context text passed to some parsers, built from the device name and manufacturer; the
    /// null-conditional access keeps a null Device from throwing.
    /// </summary>
    private string ParseContext() => $"{Device?.DisplayName} - {Device?.Information.ManufacturerName}";

    /// <summary>
    /// Only the control point is kept. It gets a new read/write context each time it is discovered,
    /// and until then SendControlCommandAsync returns false.
    /// </summary>
    protected override void OnBluetoothCharacteristicDiscovered(IBluetoothCharacteristic characteristic)
    {
        base.OnBluetoothCharacteristicDiscovered(characteristic);

        if (characteristic.Type == BluetoothCharacteristicType.FitnessMachineControlPoint)
        {
            _controlCharacteristic = characteristic;
            _controlContext = new BluetoothSynchronizedReadWriteContext(_controlCharacteristic, _contextCancelSource.Token);
        }
    }

    /// <summary>
    /// Read from the device on every access, so changes to the Record settings take effect on the
    /// next packet.
    /// </summary>
    FitnessMachineSettings Settings => Device.GetSettings<FitnessMachineSettings>();

    /// <summary>
    /// Dispatches each notification by characteristic type and drops packets once the handler is
    /// disposed or disabled. Data packets turn on the Has flags even when recording of that type is
    /// off, and a batch is raised only when it holds at least one value.
    /// </summary>
    protected override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data)
    {
        if (IsDisposed || !Enabled)
        {
            return;
        }

        switch (dataType)
        {
            case BluetoothCharacteristicType.FitnessMachineStatus:
            {
                // Parse returns a subclass per status code, matched by type below; codes without
                // their own subclass fall to the default branch and are checked by StatusCode.
                var status = FitnessMachineStatusData.Parse(data);

                switch (status)
                {
                    // Keeps TargetPower in step with the target the machine reports.
                    case FitnessMachineStatusTargetPower targetPower:
                        TargetPower = targetPower.Power;
                        break;

                    case FitnessMachineStatusTargetSpeed targetSpeed:
                        TargetSpeed = targetSpeed.Speed;
                        break;

                    case FitnessMachineStatusSpinDown spinDown:
                    {
                        switch (spinDown.Status)
                        {
                            // The alert is fire-and-forget, so the notification handler does not
                            // wait for the user; the flag limits it to one alert per request.
                            case FitnessMachineSpinDownStatus.SpinDownRequested:
                            {
                                if (!_spinDownRequested)
                                {
                                    _spinDownRequested = true;

                                    ThreadHelper.Forget(UIHelper.ShowAlertAsync($"Trainer {Device.DisplayName}", $"Spin down requested. Please use the trainers manufacture app to perform spin-down calibration."));
                                }
                                break;
                            }

                            // Any other spin-down status clears the flag, so a later request shows
                            // the alert again.
                            default:
                                _spinDownRequested = false;
                                break;
                        }

                        break;
                    }

                    default:

                        switch (status.StatusCode)
                        {
                            // A machine reset clears both targets back to unknown and clears the
                            // spin-down flag.
                            case FitnessMachineStatusCode.Reset:
                                TargetPower = float.NaN;
                                TargetSpeed = float.NaN;

                                _spinDownRequested = false;
                                break;

                            // Setting Failed makes the next recording or target call request
                            // control again.
                            case FitnessMachineStatusCode.ControlPermissionLost:
                                HasControl = FTMSControlState.Failed;
                                break;
                        }

                        break;
                }

                break;
            }

            // Each supported-range packet is stored as a RangeValue with minimum, maximum and
            // increment in the device value store.
            case BluetoothCharacteristicType.SupportedResistanceLevelRange:
            {
                var range = SupportedResistanceLevelRangeData.Parse(data, ParseContext());

                ResistanceLevelRange = new RangeValue(range.Minimum, range.Maximum, range.Increment);
                break;
            }

            case BluetoothCharacteristicType.SupportedPowerRange:
            {
                SupportedPowerRangeData range = SupportedPowerRangeData.Parse(data);

                PowerRange = new RangeValue(range.Minimum, range.Maximum, range.Increment);
                break;
            }

            case BluetoothCharacteristicType.SupportedSpeedRange:
            {
                SupportedSpeedRangeData range = SupportedSpeedRangeData.Parse(data, ParseContext());

                SpeedRange = new RangeValue(range.Minimum, range.Maximum, range.Increment);
                break;
            }

            case BluetoothCharacteristicType.SupportedInclinationRange:
            {
                SupportedInclinationRangeData range = SupportedInclinationRangeData.Parse(data);

                InclinationRange = new RangeValue(range.Minimum, range.Maximum, range.Increment);
                break;
            }

            // Speed is marked available for every machine regardless of flags, while the other
            // measurements and the settable targets come from the feature bit flags.
            // NotifyServiceUpdated is called afterward so the device is told the capabilities
            // changed.
            case BluetoothCharacteristicType.FitnessMachineFeature:
            {
                var feature = FitnessMachineFeatureData.Parse(data, ParseContext());

                HasSpeedMeasurement = true;
                HasPowerMeasurement = feature.MachineFeatures.HasFlag(MachineFeatures.PowerSupported);
                HasCadenceMeasurement = feature.MachineFeatures.HasFlag(MachineFeatures.CadenceSupported);
                HasHeartRateMeasurement = feature.MachineFeatures.HasFlag(MachineFeatures.HeartRateSupported);
                HasInclinationMeasurement = feature.MachineFeatures.HasFlag(MachineFeatures.InclinationSupported);

                CanSetTargetPower = feature.TargetFeatures.HasFlag(TargetFeatures.PowerSupported);
                CanSetTargetSpeed = feature.TargetFeatures.HasFlag(TargetFeatures.SpeedSupported);
                CanSetTargetInclination = feature.TargetFeatures.HasFlag(TargetFeatures.InclinationSupported);

                Device.NotifyServiceUpdated(this);
                break;
            }
            // Each field the packet carries turns its Has flag on even when its Record setting is
            // off, so AvailableMeasurementTypes still lists it; recorded values are clamped to at
            // least 0.
            case BluetoothCharacteristicType.IndoorBikeData:
            {
                var measurement = IndoorBikeMeasurementData.Parse(data);

                var batch = CreateMeasurementBatch();

                if (measurement.HasInstantSpeed)
                {
                    HasSpeedMeasurement = true;

                    if (Settings.RecordSpeed)
                    {
                        batch.Add(MeasurementType.Speed, Math.Max(0,measurement.InstantSpeed));
                    }
                }

                if (measurement.HasInstantPower)
                {
                    HasPowerMeasurement = true;

                    if (Settings.RecordPower)
                    {
                        batch.Add(MeasurementType.CyclingPower, Math.Max(0, measurement.InstantPower));
                    }
                }

                if (measurement.HasInstantCadence)
                {
                    HasCadenceMeasurement = true;

                    if (Settings.RecordCadence)
                    {
                        batch.Add(MeasurementType.Cadence, Math.Max(0, measurement.InstantCadence));
                    }
                }

                // A heart rate of 0 is treated as absent, so it neither marks heart rate available
                // nor is recorded.
                if (measurement.HasHeartRate && measurement.HeartRate > 0)
                {
                    HasHeartRateMeasurement = true;

                    if (Settings.RecordHeartRate)
                    {
                        batch.Add(MeasurementType.HeartRate, Math.Max(0, measurement.HeartRate));
                    }
                }

                if (!batch.IsEmpty)
                {
                    RaiseMeasurementReceived(batch);
                }

                break;
            }

            // Rower average power is recorded as CyclingPower and stroke rate as Cadence.
            case BluetoothCharacteristicType.RowerData:
            {
                RowerMeasurementData measurement = RowerMeasurementData.Parse(data);

                var batch = CreateMeasurementBatch();

                if (measurement.HasAveragePower)
                {
                    HasPowerMeasurement = true;

                    if (Settings.RecordPower)
                    {
                        batch.Add(MeasurementType.CyclingPower, Math.Max(0, measurement.AveragePower));
                    }
                }

                if (measurement.HasStrokeRate)
                {
                    HasCadenceMeasurement = true;

                    if (Settings.RecordCadence)
                    {
                        batch.Add(MeasurementType.Cadence, Math.Max(0, measurement.StrokeRate));
                    }
                }

                if (measurement.HasAveragePace)
                {
                    HasSpeedMeasurement = true;

                    if (Settings.RecordSpeed)
                    {
                        // 500 is divided by the average pace (seconds per 500 m) to get metres per
                        // second before converting, for example a pace of 120 gives about 4.17 m/s,
                        // about 15 km/h. A pace of 0 is recorded as 0.
                        batch.Add(MeasurementType.Speed, Math.Max(0, MeasurementUnitConverter.Meter.PerSecondToKilometersPerHour(measurement.AveragePace > 0 ? 500f / (float)measurement.AveragePace : 0f)));
                    }
                }

                if (measurement.HasHeartRate && measurement.HeartRate > 0)
                {
                    HasHeartRateMeasurement = true;

                    if (Settings.RecordHeartRate)
                    {
                        batch.Add(MeasurementType.HeartRate, Math.Max(0, measurement.HeartRate));
                    }
                }

                if (!batch.IsEmpty)
                {
                    RaiseMeasurementReceived(batch);
                }

                break;
            }

            // Treadmill packets supply only speed and inclination.
            case BluetoothCharacteristicType.TreadmillData:
            {
                var measurement = TreadmillMeasurementData.Parse(data);

                var batch = CreateMeasurementBatch();

                if (measurement.HasInstantSpeed)
                {
                    HasSpeedMeasurement = true;

                    if (Settings.RecordSpeed)
                    {
                        batch.Add(MeasurementType.Speed, Math.Max(0, measurement.InstantSpeed));
                    }
                }

                // Readings equal to 0x7FFF are skipped entirely. Other readings are recorded
                // clamped at 0, so a negative incline is stored as 0.
                if (measurement.HasInclination && measurement.Inclination != 0x7FFF)
                {
                    HasInclinationMeasurement = true;

                    if (Settings.RecordInclination)
                    {
                        batch.Add(MeasurementType.Inclination, Math.Max(0, measurement.Inclination));
                    }
                }

                if (!batch.IsEmpty)
                {
                    RaiseMeasurementReceived(batch);
                }

                break;
            }

            // Only instant speed is taken from cross-trainer packets. Step and stair climber
            // packets are subscribed to but match no case, so they are ignored.
            case BluetoothCharacteristicType.CrossTrainerData:
            {
                var measurement = CrossTrainerMeasurementData.Parse(data);

                MeasurementValueBatch batch = CreateMeasurementBatch();

                if (measurement.HasInstantSpeed)
                {
                    HasSpeedMeasurement = true;

                    if (Settings.RecordSpeed)
                    {
                        batch.Add(MeasurementType.Speed, Math.Max(0, measurement.InstantSpeed));
                    }
                }

                if (!batch.IsEmpty)
                {
                    RaiseMeasurementReceived(batch);
                }

                break;
            }

            // Control point replies also arrive here. Failures are only logged, except that a
            // control request answered ControlNotAllowed sets HasControl to Failed.
            case BluetoothCharacteristicType.FitnessMachineControlPoint:
            {
                var response = FitnessMachineControlResponse.Parse(data);


                if (response.Result != FitnessMachineControlResponseResult.Succeeded)
                {
                    Log.Warning($"notified ftms failed control request: {response.Result}");

                    switch (response.RequestCode)
                    {
                        case FitnessMachineControlCode.ReqeustControl when response.Result == FitnessMachineControlResponseResult.ControlNotAllowed:
                            HasControl = FTMSControlState.Failed;
                            break;
                    }
                }
                
                break;
            }
        }
    }

    public override bool OnSettingsUpdated(IDeviceSetting value)
    {
        return base.OnSettingsUpdated(value);
    }

    /// <summary>
    /// These command objects build the bytes written to the control point, and each payload starts
    /// with the op code from Type.
    /// </summary>
    class FitnessMachineControlCommand
    {
        public FitnessMachineControlCommand(FitnessMachineControlCode type)
        {
            Type = type;
        }

        public FitnessMachineControlCode Type { get; }

        /// <summary>
        /// The plain command has no parameters, so the payload is just the op code byte.
        /// </summary>
        public virtual byte[] GetPayload()
        {
            return new byte[] { (byte)Type }; ;
        }
    }

    class FitnessMachineSetTargetPowerCommand : FitnessMachineControlCommand
    {
        public FitnessMachineSetTargetPowerCommand(float power)
            : base(FitnessMachineControlCode.SetTargetPower)
        {
            Power = power;
        }

        public float Power { get; }

        /// <summary>
        /// Power is truncated to a 16-bit signed integer, and its two bytes follow the op code in
        /// BitConverter order, which is little-endian on little-endian hosts. For example, 250.7 W
        /// becomes 250, giving the op code, then 0xFA and 0x00.
        /// </summary>
        public override byte[] GetPayload()
        {
            var data = BitConverter.GetBytes((short)Power);

            byte[] bytes =
            {
                (byte)Type,
                data[0],
                data[1]
            };

            return bytes;
        }
    }

    /// <summary>
    /// Stop and pause share the StopPause op code and differ only in the parameter byte.
    /// </summary>
    class FitnessMachineStopCommand : FitnessMachineControlCommand
    {
        public FitnessMachineStopCommand()
            : base(FitnessMachineControlCode.StopPause)
        {
        }

        public override byte[] GetPayload() => new byte[] { (byte)Type, (byte)FitnessMachineStopPauseType.Stop };
    }

    class FitnessMachinePauseCommand : FitnessMachineControlCommand
    {
        public FitnessMachinePauseCommand()
            : base(FitnessMachineControlCode.StopPause)
        {
        }

        public override byte[] GetPayload() => new byte[] { (byte)Type, (byte)FitnessMachineStopPauseType.Paused };
    }
}

/// <summary>
/// Minimum, maximum and step of a machine's supported range.
/// </summary>
public struct RangeValue
{
    public RangeValue(int minimum, int maximum, int increment)
    {
        Minimum = minimum;
        Maximum = maximum;
        Increment = increment;
    }
    
    public int Minimum { get; }

    public int Maximum { get; }

    public int Increment { get; }

    /// <summary>
    /// Checks bounds only, inclusive at both ends; Increment is not used here.
    /// </summary>
    public bool CheckValue(int value)
    {
        return value >= Minimum && value <= Maximum;
    }

    /// <summary>
    /// Default for ranges not yet read; with bounds 0 and int.MaxValue, it accepts every
    /// non-negative value.
    /// </summary>
    public static readonly RangeValue InValid = new RangeValue(0, int.MaxValue, 1);
}
