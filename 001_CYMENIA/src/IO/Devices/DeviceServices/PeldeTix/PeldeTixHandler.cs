using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.Threading;
using CYMENIA.Core.Message;
using CYMENIA.Util;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    /// <summary>
    /// Handles the analyzer's Bluetooth characteristics. It turns packets into measurement batches,
    /// mirrors mask, flow-tube and timeout settings to the device, and tracks calibration state.
    /// </summary>
    public class PeldeTixHandler : BaseBluetoothHandler<PeldeTixSettings>
    {
        private bool _serviceReady;
        private PeldeTixDeviceState _state;
        private BreathState _breathState;
        private VO2VolumeCorrectionMode _volumeMode;
        private VO2IdleTimeoutModes _idleTimeoutMode;
        private VO2VenturiSize _venturiSize;
        private VO2MaskSize _maskSize;
        private PeldeTixDeviceCalibrationInformation _calibrationInformation;
        private IBluetoothCharacteristic _communicationInputCharacteristic;

        private TimeSpan elapsedTimeDuringVentilatoryMeasurement;
        private PeldeTixMeasurementVentilatory latestVentilatoryMeasurement;
        private PeldeTixMeasurementGasExchange latestGasExchangeMeasurement;
        private PeldeTixMeasurementEnvironment latestEnvironmentMeasurement;

        public event EventHandler<PeldeTixDeviceState> StateChanged;
        public event EventHandler<BreathState> BreathStateChanged;
        public event EventHandler<VO2VenturiSize> VenturiSizeChanged;
        public event EventHandler<VO2MaskSize> MaskSizeChanged;
        public event EventHandler<VO2VolumeCorrectionMode> VolumeCorrectionModeChanged;
        public event EventHandler<VO2AutoRecalibrationMode> AutorecalibrationModeChanged;
        public event EventHandler<VO2IdleTimeoutModes> IdleTimeoutModeChanged;

        /// <summary>
        /// Subscribes to the six characteristics this handler decodes.
        /// </summary>
        public PeldeTixHandler(IBluetoothDevice device, IBluetoothService serviceInstance)
            : this(device, serviceInstance,
                BluetoothCharacteristicType.PeldeTixCommunicationIn,
                BluetoothCharacteristicType.PeldeTixCommunicationOut,
                BluetoothCharacteristicType.PeldeTixDataMeasurement,
                BluetoothCharacteristicType.PeldeTixVentilatory,
                BluetoothCharacteristicType.PeldeTixGasExchange,
                BluetoothCharacteristicType.PeldeTixEnvironment)
        {
            InitSettings();
        }

        /// <summary>
        /// Lets a derived handler choose its own characteristic set. The first command sent after
        /// this waits SEND_DELAY.
        /// </summary>
        protected PeldeTixHandler(IBluetoothDevice device, IBluetoothService serviceInstance, params BluetoothCharacteristicType[] characteristicTypes)
            : base("VM Pro", device, serviceInstance, false, characteristicTypes)
        {
            _serviceReady = false;
            _calibrationInformation = new PeldeTixDeviceCalibrationInformation();
            InitSettings();
        }

        private void InitSettings()
        {
            PeldeTixSettings settings = GetServiceSettings();
            VenturiSize = settings.VenturiSize;
            MaskSize = settings.MaskSize;
            VolumeCorrectionMode = settings.VolumeCorrectionMode;
            AutoRecalibrationMode = settings.AutoRecalibrationMode;
            IdleTimeoutMode = settings.IdleTimeoutMode;
        }

        /// <summary>
        /// Waited once before the first command after creation or disposal.
        /// </summary>
        private static readonly TimeSpan SEND_DELAY = TimeSpan.FromMilliseconds(200);

        public override MeasurementType[] MeasurementTypes
        {
            get
            {
                // The list is rebuilt on every read and depends on the device level. Before the
                // model number is known, only the base types are listed.
                var list = new List<MeasurementType> { MeasurementType.Breathing, MeasurementType.VT, MeasurementType.VE, MeasurementType.FeO2, MeasurementType.VO2, MeasurementType.VentConsume };
                if (HasCO2())
                {
                    list.Add(MeasurementType.FeCO2);
                    list.Add(MeasurementType.VCO2);
                    list.Add(MeasurementType.RQ);
                }

                if (HasExhaleTemp())
                {
                    list.Add(MeasurementType.ExhaleTemperature);
                }

                if (HasOxygenSensorHumidity())
                {
                    list.Add(MeasurementType.OxygenSensorHumidity);
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// The State and BreathState setters never raise events. StateChanged is raised by
        /// ReceiveCommand after State is set.
        /// </summary>
        public PeldeTixDeviceState State
        {
            get { return _state; }
            private set
            {
                if (_state != value)
                {
                    _state = value;
                }
            }
        }

        public BreathState BreathState
        {
            get { return _breathState; }
            private set
            {
                if (_breathState != value)
                {
                    _breathState = value;
                }
            }
        }

        /// <summary>
        /// Setters on these properties write through to the stored service settings only when the
        /// value changes. They raise no events; events are raised in ReceiveCommand.
        /// </summary>
        public VO2VenturiSize VenturiSize
        {
            get { return _venturiSize; }
            private set
            {
                if (_venturiSize != value)
                {
                    _venturiSize = value;
                    GetServiceSettings().VenturiSize = value;
                }
            }
        }

        public VO2MaskSize MaskSize
        {
            get { return _maskSize; }
            private set
            {
                if (_maskSize != value)
                {
                    _maskSize = value;
                    GetServiceSettings().MaskSize = value;
                }
            }
        }

        public VO2VolumeCorrectionMode VolumeCorrectionMode
        {
            get { return _volumeMode; }
            private set
            {
                // Any differing value stores ATPS in both the field and the settings, so this
                // property can only ever change to ATPS.
                if (_volumeMode != value)
                {
                    _volumeMode = VO2VolumeCorrectionMode.ATPS;
                    GetServiceSettings().VolumeCorrectionMode = VO2VolumeCorrectionMode.ATPS;
                }
            }
        }

        private VO2AutoRecalibrationMode _autoRecalibrationMode = VO2AutoRecalibrationMode.Disabled;
        public VO2AutoRecalibrationMode AutoRecalibrationMode
        {
            get { return _autoRecalibrationMode; }
            private set
            {
                // Any differing value stores Disabled in both the field and the settings, so this
                // property can only ever change to Disabled.
                if (_autoRecalibrationMode != value)
                {
                    _autoRecalibrationMode = VO2AutoRecalibrationMode.Disabled;
                    GetServiceSettings().AutoRecalibrationMode = VO2AutoRecalibrationMode.Disabled;
                }
            }
        }

        public VO2IdleTimeoutModes IdleTimeoutMode
        {
            get { return _idleTimeoutMode; }
            private set
            {
                if (_idleTimeoutMode != value)
                {
                    _idleTimeoutMode = value;
                    GetServiceSettings().IdleTimeoutMode = value;
                }
            }
        }

        public PeldeTixDeviceCalibrationInformation CalibrationInformation
        {
            get { return _calibrationInformation; }
        }

        public virtual bool IsCalibrating
        {
            get { return State == PeldeTixDeviceState.Calibrating; }
        }

        public virtual bool IsCalibrated
        {
            get { return CalibrationInformation.IsCalibrated; }
        }

        public void RequestRecalibration()
        {
            SendCommand(PeldeTixDeviceCommandType.SetState, 1);
        }

        public void SendDFUModeCommand()
        {
            SendCommand(PeldeTixDeviceCommandType.RequestEnterDfuMode, 0);
            ((IBluetoothDevice)Device).Peripheral.AdvertisedData.Expire();
        }

        public void RequestForceDiffpCalib()
        {
            SendCommand(PeldeTixDeviceCommandType.RequestForceDiffpCalib, 0);
        }

        public override bool OnSettingsUpdated(IDeviceSetting value)
        {
            base.OnSettingsUpdated(value);

            // Returns true for any settings of this type, even when nothing changed. Each changed
            // field updates the property first and then sends one command.
            if (value is PeldeTixSettings)
            {
                PeldeTixSettings settings = value as PeldeTixSettings;
                if (settings.VenturiSize != VenturiSize)
                {
                    VenturiSize = settings.VenturiSize;
                    SendCommand(PeldeTixDeviceCommandType.SetVenturiSize, (byte)settings.VenturiSize);
                }

                if (settings.MaskSize != MaskSize)
                {
                    MaskSize = settings.MaskSize;
                    SendCommand(PeldeTixDeviceCommandType.SetMaskSize, (byte)settings.MaskSize);
                }

                if (settings.VolumeCorrectionMode != VolumeCorrectionMode)
                {
                    VolumeCorrectionMode = settings.VolumeCorrectionMode;
                    SendCommand(PeldeTixDeviceCommandType.SetVolumeCorrectionMode, 0);
                }

                if (settings.AutoRecalibrationMode != AutoRecalibrationMode)
                {
                    AutoRecalibrationMode = settings.AutoRecalibrationMode;
                    SendCommand(PeldeTixDeviceCommandType.SetAutoRecalibMode, 1);
                }

                if (settings.IdleTimeoutMode != IdleTimeoutMode)
                {
                    IdleTimeoutMode = settings.IdleTimeoutMode;
                    SendCommand(PeldeTixDeviceCommandType.SetIdleTimeoutMode, (byte)settings.IdleTimeoutMode);
                }

                return true;
            }

            return false;
        }

        #region Handle Data Methods

        protected override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data)
        {
            // Packets are ignored after disposal, while disabled, and from serial numbers on the
            // blacklist.
            if (IsDisposed || !Enabled)
            {
                return;
            }

            if (Device != null && Device.Information != null &&
                Device.Information.SerialNumber != null && blackListHelper.IsBlackListed(Device.Information.SerialNumber))
            {
                return;
            }

            Session s = CurrentSession;
            // Weight stays 0 without a session or athlete, and every per-weight value below is
            // skipped when it is 0. Pounds are converted to kilograms first, so 154 lb becomes
            // about 69.9 kg.
            float athleteWeight = 0;
            if (s != null)
            {
                if (s.AthleteForSession != null)
                {
                    athleteWeight = s.AthleteForSession.Weight;
                    if (athleteWeight > 0 && s.AthleteForSession.WeightUnit == WeightUnit.LB)
                    {
                        athleteWeight = MeasurementUnitConverter.Pound.ToKilograms(athleteWeight);
                    }
                }
            }

            switch (dataType)
            {
                case BluetoothCharacteristicType.PeldeTixCommunicationOut:
                    if (HasInt16ComOut())
                    {
                        if (data.Length > 2)
                        {
                            // The 16-bit value is little-endian: data[1] = 0x2C and data[2] = 0x01
                            // give 300. Packets shorter than three bytes are dropped without a
                            // log.
                            ushort s16Value = data[1];
                            s16Value |= (ushort)(data[2] << 8);
                            ReceiveCommand((PeldeTixDeviceCommandType)data[0], s16Value);
                        }
                    }
                    else
                    {
                        if (data.Length > 1)
                        {
                            ReceiveCommand((PeldeTixDeviceCommandType)data[0], data[1]);
                        }
                    }

                    break;
                case BluetoothCharacteristicType.PeldeTixDataMeasurement:
                    // A parse that yields the default value means the packet is dropped without
                    // raising anything.
                    PeldeTixMeasurementData val = PeldeTixMeasurementData.Parse(data, GetDeviceVersion());
                    if (val.Equals(default(PeldeTixMeasurementData)))
                    {
                        return;
                    }
                    MeasurementValueBatch measurements = CreateMeasurementBatch();
                    measurements.Add(MeasurementType.Breathing, val.Rf);
                    measurements.Add(MeasurementType.VT, val.Tv);
                    measurements.Add(MeasurementType.VE, val.Ve);
                    // Gas values are reported only when FeO2 or VO2 differs from 22. A packet
                    // where both equal 22 passes only the breathing, VT and VE values.
                    if (Math.Abs(val.FeO2 - 22f) > double.Epsilon || Math.Abs(val.VO2 - 22f) > double.Epsilon)
                    {
                        measurements.Add(MeasurementType.FeO2, val.FeO2);
                        measurements.Add(MeasurementType.VO2, val.VO2);
                        measurements.Add(MeasurementType.VentConsume, val.VentilationVO2);
                        if (s != null)
                        {
                            val.VO2ByWeight = 0;
                            if (athleteWeight > 0)
                            {
                                // Rounded to one decimal place: VO2 3500 with 70 kg gives 50.0.
                                // This is added only when there is a session and a positive
                                // weight.
                                val.VO2ByWeight = (float)Math.Round(((double)val.VO2 / athleteWeight), 1);
                                measurements.Add(MeasurementType.VO2ByWeight, val.VO2ByWeight);
                            }
                        }
                    }

                    if (HasExhaleTemp())
                    {
                        measurements.Add(MeasurementType.ExhaleTemperature, val.ExhaleTemp);
                    }

                    if (HasOxygenSensorHumidity())
                    {
                        measurements.Add(MeasurementType.OxygenSensorHumidity, val.OxygenSensorHumidity);
                    }

                    RaiseMeasurementReceived(measurements);
                    break;
                case BluetoothCharacteristicType.PeldeTixVentilatory:
                    MeasurementValueBatch batch = CreateMeasurementBatch();
                    // This batch time is kept so that later gas exchange and environment batches
                    // share the timestamp of the latest ventilatory packet. Before any ventilatory
                    // packet arrives, they use TimeSpan.Zero.
                    elapsedTimeDuringVentilatoryMeasurement = batch.Time;
                    latestVentilatoryMeasurement = PeldeTixMeasurementVentilatory.Parse(data, GetDeviceVersion());
                    if (latestVentilatoryMeasurement.Equals(default(PeldeTixMeasurementVentilatory)))
                    {
                        return;
                    }
                    batch.Add(MeasurementType.Breathing, latestVentilatoryMeasurement.Rf);
                    batch.Add(MeasurementType.VT, latestVentilatoryMeasurement.Tv);
                    batch.Add(MeasurementType.VE, latestVentilatoryMeasurement.Ve);
                    RaiseMeasurementReceived(batch);
                    break;
                case BluetoothCharacteristicType.PeldeTixGasExchange:
                    latestGasExchangeMeasurement = PeldeTixMeasurementGasExchange.Parse(data, GetDeviceVersion());
                    if (latestGasExchangeMeasurement.Equals(default(PeldeTixMeasurementGasExchange)))
                    {
                        return;
                    }

                    MeasurementValueBatch gasExchangeBatch = CreateMeasurementBatch(elapsedTimeDuringVentilatoryMeasurement);
                    gasExchangeBatch.Add(MeasurementType.FeO2, latestGasExchangeMeasurement.FeO2);
                    gasExchangeBatch.Add(MeasurementType.VO2, latestGasExchangeMeasurement.VO2);
                    latestGasExchangeMeasurement.VO2ByWeight = 0f;
                    latestGasExchangeMeasurement.VCO2ByWeight = 0f;
                    if (Math.Abs(athleteWeight) > double.Epsilon)
                    {
                        latestGasExchangeMeasurement.VO2ByWeight = (float)Math.Round(((double)latestGasExchangeMeasurement.VO2 / athleteWeight), 1);
                        gasExchangeBatch.Add(MeasurementType.VO2ByWeight, latestGasExchangeMeasurement.VO2ByWeight);
                    }

                    // FeCO2, VCO2, their per-weight value and RQ are all skipped while VCO2 is
                    // zero.
                    if (Math.Abs(latestGasExchangeMeasurement.VCO2) > double.Epsilon)
                    {
                        gasExchangeBatch.Add(MeasurementType.FeCO2, latestGasExchangeMeasurement.FeCO2);
                        gasExchangeBatch.Add(MeasurementType.VCO2, latestGasExchangeMeasurement.VCO2);
                        if (Math.Abs(athleteWeight) > double.Epsilon)
                        {
                            latestGasExchangeMeasurement.VCO2ByWeight = (float)Math.Round(((double)latestGasExchangeMeasurement.VCO2 / athleteWeight), 1);
                            gasExchangeBatch.Add(MeasurementType.VCO2ByWeight, latestGasExchangeMeasurement.VCO2ByWeight);
                        }

                        // respiratory quotient  VCO2/VO2
                        float breathingRespQuotientValue = latestGasExchangeMeasurement.VCO2 / latestGasExchangeMeasurement.VO2;
                        gasExchangeBatch.Add(MeasurementType.RQ, breathingRespQuotientValue);
                    }

                    if (!Single.IsNaN(latestGasExchangeMeasurement.VO2) && Math.Abs(latestGasExchangeMeasurement.VO2) > double.Epsilon)
                    {
                        // Uses Ve from the latest ventilatory packet, not from this one. For
                        // example, Ve 60 with VO2 3000 gives 60 / 3 = 20.
                        var ventilation_VO2 = (float)(latestVentilatoryMeasurement.Ve / (latestGasExchangeMeasurement.VO2 * 0.001));
                        gasExchangeBatch.Add(MeasurementType.VentConsume, ventilation_VO2);
                    }

                    RaiseMeasurementReceived(gasExchangeBatch);
                    break;
                case BluetoothCharacteristicType.PeldeTixEnvironment:
                    latestEnvironmentMeasurement = PeldeTixMeasurementEnvironment.Parse(data, GetDeviceVersion());
                    if (latestEnvironmentMeasurement.Equals(default(PeldeTixMeasurementEnvironment)))
                    {
                        return;
                    }
                    MeasurementValueBatch environmentBatch = CreateMeasurementBatch(elapsedTimeDuringVentilatoryMeasurement);
                    environmentBatch.Add(MeasurementType.AmbientPressure, latestEnvironmentMeasurement.Pressure);
                    environmentBatch.Add(MeasurementType.ExhaleTemperature, latestEnvironmentMeasurement.Temperature);
                    environmentBatch.Add(MeasurementType.OxygenSensorHumidity, latestEnvironmentMeasurement.Humidity);
                    environmentBatch.Add(MeasurementType.AmbientO2, latestEnvironmentMeasurement.AmbientO2);
                    // Ambient CO2 is left out while it reads zero.
                    if (Math.Abs(latestEnvironmentMeasurement.AmbientCO2) > double.Epsilon)
                    {
                        environmentBatch.Add(MeasurementType.AmbientCO2, latestEnvironmentMeasurement.AmbientCO2);
                    }

                    RaiseMeasurementReceived(environmentBatch);
                    break;
            }
        }

        private int _devVersion = int.MinValue;

        private int GetDeviceVersion()
        {
            // int.MinValue marks the version as not yet resolved. The fallback returns of 0 below
            // are not cached, so the model number is read again on later calls until it is
            // available.
            if (_devVersion == int.MinValue)
            {
                if (string.IsNullOrEmpty(Device?.Information?.ModelNumber))
                {
                    return 0;
                }

                string[] versions = Device.Information.ModelNumber.Split('.');
                if (versions.Length != 3)
                {
                    return 0;
                }

                string version1 = versions[0];
                string version2 = versions[1];

                // The first two parts of the model number select the feature level. "0.18.x" maps
                // to 1, any other "0.x" maps to 0, "1.2" and "1.3" map to 2, "1.4" maps to 3, any
                // other "1.x" maps to 1, and "2.x" maps to 4.
                switch (version1)
                {
                    case "0":
                        _devVersion = version2 switch {
                            "18" => 1,
                            _ => 0
                        };
                        break;

                    case "1":
                        _devVersion = version2 switch {
                            "2" => 2,
                            "3" => 2,
                            "4" => 3,
                            _ => 1
                        };
                        break;

                    case "2":
                        _devVersion = 4;
                        break;
                }
            }

            return _devVersion;
        }

        /// <summary>
        /// Feature gates by level: above 0 enables exhale temperature, humidity and calibration
        /// events. Above 1 enables gas calibration options, above 2 enables 16-bit replies, and
        /// above 3 enables CO2.
        /// </summary>
        private bool HasExhaleTemp()
        {
            return GetDeviceVersion() > 0;
        }

        private bool HasOxygenSensorHumidity()
        {
            return GetDeviceVersion() > 0;
        }

        private bool HasAutoCalibration()
        {
            return GetDeviceVersion() > 0;
        }

        public bool HasGasCalibrationOptions()
        {
            return GetDeviceVersion() > 1;
        }

        public bool HasInt16ComOut()
        {
            return GetDeviceVersion() > 2;
        }

        public bool HasCO2()
        {
            return GetDeviceVersion() > 3;
        }
        #endregion

        #region VO2 Command methods

        private readonly PeldeTixBlackListHelper blackListHelper = new PeldeTixBlackListHelper();

        private bool SendCommand(PeldeTixDeviceCommandType commandType, byte value)
        {
            // Commands can only be sent once the input characteristic has been discovered. Until
            // then they are logged and reported as false.
            if (_communicationInputCharacteristic == null)
            {
                Log.Error("PeldeTix: communication input is null");
                return false;
            }

            // The first write after the handler is created or disposed blocks the calling thread
            // for SEND_DELAY. Later writes are sent immediately.
            if (!_serviceReady)
            {
                Task.Delay(SEND_DELAY).Wait();
                _serviceReady = true;
            }

            // Every command is two bytes, the command type followed by a one-byte value.
            _communicationInputCharacteristic.WriteValue(new byte[] { (byte)commandType, value });

            return true;
        }

        private void ReceiveCommand(PeldeTixDeviceCommandType commandType, ushort value)
        {
            switch (commandType)
            {
                case PeldeTixDeviceCommandType.SetState:
                case PeldeTixDeviceCommandType.GetState:
                {
                    // Bit 2 of the state value flags persisted calibration. It is stripped before
                    // the cast, so a value of 6 means calibrated with state 2.
                    int persistedCalibrationMask = 4;
                    GetDeviceVersion();
                    // Flag indicates device has persisted calibration
                    bool calibrated = (value & persistedCalibrationMask) != 0;
                    // The byte cast also drops the high byte of a 16-bit value, so 0x0106 becomes
                    // state 2.
                    value = (byte)(value & ~persistedCalibrationMask);
                    PeldeTixDeviceState newState = (PeldeTixDeviceState) value;
                    if (CalibrationInformation.IsCalibrated != calibrated)
                    {
                        CalibrationInformation.IsCalibrated = calibrated;
                    }
                    // Progress is reset whenever the device leaves or is not in the Calibrating
                    // state. GetCalibrationProgress refills it during calibration.
                    if (newState != PeldeTixDeviceState.Calibrating)
                    {
                        CalibrationInformation.CalibrationProgress = 0; // Reset statistics
                    }

                    State = newState;
                    NotifyUpdateCalibrationState();
                    ThreadHelper.RunOnMainThread(() => { StateChanged?.Invoke(this, State); });
                    break;
                }

                case PeldeTixDeviceCommandType.GetCalibrationProgress:
                    // Clamped to the range 0 to 100, so 250 becomes 100.
                    CalibrationInformation.CalibrationProgress = Math.Min(Math.Max((int)value, 0), 100);
                    NotifyUpdateCalibrationState();
                    break;
                case PeldeTixDeviceCommandType.GetVenturiSize:
                    VenturiSize = EnumUtil.Convert(value, VO2VenturiSize.Standard);
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        VenturiSizeChanged?.Invoke(this, VenturiSize);
                    });
                    break;

                case PeldeTixDeviceCommandType.GetMaskSize:
                    MaskSize = EnumUtil.Convert(value, VO2MaskSize.Small);
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        MaskSizeChanged?.Invoke(this, MaskSize);
                    });
                    break;

                case PeldeTixDeviceCommandType.GetVolumeCorrectionMode:
                    VolumeCorrectionMode = EnumUtil.Convert(value, VO2VolumeCorrectionMode.ATPS);
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        VolumeCorrectionModeChanged?.Invoke(this, VolumeCorrectionMode);
                    });
                    break;

                case PeldeTixDeviceCommandType.GetIdleTimeoutMode:
                    IdleTimeoutMode = EnumUtil.Convert(value, VO2IdleTimeoutModes.Enabled);
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        IdleTimeoutModeChanged?.Invoke(this, IdleTimeoutMode);
                    });
                    break;

                case PeldeTixDeviceCommandType.GetAutoRecalibMode:
                    AutoRecalibrationMode = EnumUtil.Convert(value, VO2AutoRecalibrationMode.Enabled);
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        AutorecalibrationModeChanged?.Invoke(this, AutoRecalibrationMode);
                    });
                    break;

                case PeldeTixDeviceCommandType.Error:
                    new DeviceError(value);
                    RaiseDeviceErrorReceived(value);
                    break;

                case PeldeTixDeviceCommandType.BreathStateChanged:
                    BreathState newBreathState;
                    // Values other than 0, 1 and 2 are ignored. A repeated state is not raised
                    // again.
                    if (value == 0) //VO2_BREATH_STATE_INHALE
                    {
                        newBreathState = BreathState.Inhale;
                    }
                    else if (value == 2) //VO2_BREATH_STATE_EXHALE
                    {
                        newBreathState = BreathState.Exhale;
                    }
                    else if (value == 1)//VO2_BREATH_STATE_REST
                    {
                        newBreathState = BreathState.None;
                    }
                    else
                    {
                        return;
                    }

                    if (newBreathState == _breathState)
                    {
                        return;
                    }
                    
                    // The field is set directly, and the event is raised here instead of through
                    // the property.
                    _breathState = newBreathState;
                    ThreadHelper.RunOnMainThread(() => { BreathStateChanged?.Invoke(this, _breathState); });
                    break;

                default:
                    // Unknown command types are only logged.
                    Log.Error($"'{nameof(PeldeTixHandler)}': '{Device.DisplayName}' received an unknown command '{commandType}'");
                    break;
            }
        }

        /// <summary>
        /// Request to change the current VO2 State
        /// </summary>
        /// <param name="newState">The new VO2 state</param>
        /// <returns></returns>
        private bool RequestChangeState(PeldeTixDeviceState newState)
        {
            // No command is attempted while the device is disconnected.
            if (Device.IsDisconnected)
            {
                return false;
            }

            return SendCommand(PeldeTixDeviceCommandType.SetState, (byte)newState);
        }

        protected override void OnBluetoothCharacteristicDiscovered(IBluetoothCharacteristic characteristic)
        {
            base.OnBluetoothCharacteristicDiscovered(characteristic);

            if (characteristic.Type == BluetoothCharacteristicType.PeldeTixCommunicationIn)
            {
                _communicationInputCharacteristic = characteristic;
            }
        }

        protected override void OnHandleSubscriptionChanged(IBluetoothCharacteristic characteristic)
        {
            if (!characteristic.IsNotifying)
            {
                return;
            }

            // Only once replies can arrive on the output characteristic does this query the state
            // and push the stored settings. Volume correction and auto-recalibration are sent as
            // fixed values rather than taken from the settings.
            if (characteristic.Type == BluetoothCharacteristicType.PeldeTixCommunicationOut)
            {
                SendCommand(PeldeTixDeviceCommandType.GetState, 0);
                PeldeTixSettings settings = GetServiceSettings();
                SendCommand(PeldeTixDeviceCommandType.SetVenturiSize, (byte)settings.VenturiSize);
                SendCommand(PeldeTixDeviceCommandType.SetMaskSize, (byte)settings.MaskSize);
                SendCommand(PeldeTixDeviceCommandType.SetVolumeCorrectionMode, 0);
                SendCommand(PeldeTixDeviceCommandType.SetAutoRecalibMode, 1);
                SendCommand(PeldeTixDeviceCommandType.SetIdleTimeoutMode, (byte)settings.IdleTimeoutMode);
            }
        }

        #endregion

        private void NotifyUpdateCalibrationState()
        {
            // Devices at level 0 never send calibration events.
            if(HasAutoCalibration())
            {
                ThreadHelper.RunOnMainThread(() =>
                {
                    MessageHelper.Send(new VO2CalibrationEvent(this, CalibrationInformation), this);
                });
            }
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            // Marks the device as uncalibrated and notifies listeners before the handlers are
            // cleared. Resetting _serviceReady makes the next first command wait again.
            CalibrationInformation.IsCalibrated = false;
            NotifyUpdateCalibrationState();
            _serviceReady = false;
            _communicationInputCharacteristic = null;

            // Dropping subscribers releases their references once the handler is disposed.
            StateChanged = null;
            BreathStateChanged = null;
            VenturiSizeChanged = null;
            MaskSizeChanged = null;
            VolumeCorrectionModeChanged = null;
            AutorecalibrationModeChanged = null;
            IdleTimeoutModeChanged = null;
        }
    }
}
