/*
 * Connects one breath analyzer over Bluetooth. Packets arrive in OnHandleValue, are turned into
 * MeasurementValueBatch objects and raised as measurements, while command replies update state,
 * sizes, modes and calibration data and raise events on the main thread. A firmware version that
 * has a parser hands decoding, command framing and initial commands to it, and the parser reports
 * back through the internal On... methods. Firmware without a parser is decoded here, using a
 * numeric level worked out from the model number. Settings flow both ways: OnSettingsUpdated
 * pushes changed values to the device, and the private setters write values the device reports
 * back into the service settings. No command can be sent until the communication input
 * characteristic has been discovered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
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
    /// Firmware from protocol 1.3 on is decoded by the parser for its version (chosen from the
    /// model number); older firmware is decoded here.
    /// </summary>
    public class PeldeTixHandler : BaseBluetoothHandler<PeldeTixSettings>, IPeldeTixHandler
    {
        /// <summary>
        /// False until the first command is sent. SendCommand then waits SEND_DELAY once and sets
        /// it, and OnDispose clears it again.
        /// </summary>
        private bool _serviceReady;
        private PeldeTixDeviceState _state;
        private BreathState _breathState;
        private VO2VolumeCorrectionMode _volumeMode;
        private VO2IdleTimeoutModes _idleTimeoutMode;
        private VO2VenturiSize _venturiSize;
        private VO2MaskSize _maskSize;
        /// <summary>
        /// Holds calibration state for firmware without a parser, filled from the calibrated flag
        /// and the progress in command replies. Parser versions report through GasCalibInfo
        /// instead.
        /// </summary>
        private PeldeTixDeviceCalibrationInformation _calibrationInformation;
        /// <summary>
        /// Set when the PeldeTixCommunicationIn characteristic is discovered and cleared on
        /// dispose. While it is null, SendCommand logs an error, sends nothing and returns false.
        /// </summary>
        private IBluetoothCharacteristic _communicationInputCharacteristic;

        /// <summary>
        /// Created on first need by GetParser and kept for the life of the handler. It stays null
        /// while the version is unknown or has no parser, and that null selects the decoding in
        /// this class.
        /// </summary>
        private PeldeTixParserBase _parser;
        /// <summary>
        /// Null until a non-empty model number has been read. DeviceVersion caches it from then on.
        /// </summary>
        private PeldeTixDeviceVersion? _deviceVersion;
        private VO2ReportingMode _reportingMode;
        private PeldeTixDeviceSubState _subState;
        /// <summary>
        /// Together these four values are copied into every syringe event by RaiseSyringeEvent, so
        /// each syringe event carries all current syringe values, not only the one that changed.
        /// </summary>
        private int _syringeBreathCount;
        private float _syringeGoalVolume;
        private float _syringeProgress;
        private VO2SyringeVenturiFlags _syringeFlags;
        private TankCalibrationState _tankState;

        /// <summary>
        /// Holds the time of the latest ventilatory batch. Gas exchange and environment batches
        /// reuse it so their values line up with that breath. It stays zero until the first
        /// ventilatory packet arrives.
        /// </summary>
        private TimeSpan elapsedTimeDuringVentilatoryMeasurement;
        /// <summary>
        /// The gas exchange case reads Ve from this last ventilatory packet to derive ventilation
        /// per VO2. Before any ventilatory packet, Ve is the default zero, so that derived value
        /// comes out as zero.
        /// </summary>
        private PeldeTixMeasurementVentilatory latestVentilatoryMeasurement;
        private PeldeTixMeasurementGasExchange latestGasExchangeMeasurement;
        private PeldeTixMeasurementEnvironment latestEnvironmentMeasurement;

        /// <summary>
        /// Every event below is raised through ThreadHelper.RunOnMainThread, and OnDispose clears
        /// all of them.
        /// </summary>
        public event EventHandler<EventArgs.PeldeTixDeviceStateEventArgs> StateChanged;
        public event EventHandler<EventArgs.PeldeTixDeviceSubStateEventArgs> SubStateChanged;
        public event EventHandler<EventArgs.PeldeTixDeviceBreathStateEventArgs> BreathStateChanged;
        public event EventHandler<EventArgs.PeldeTixDeviceVenturiSizeEventArgs> VenturiSizeChanged;
        public event EventHandler<EventArgs.PeldeTixDeviceMaskSizeEventArgs> MaskSizeChanged;
        public event EventHandler<VO2VolumeCorrectionMode> VolumeCorrectionModeChanged;
        public event EventHandler<VO2AutoRecalibrationMode> AutorecalibrationModeChanged;
        public event EventHandler<EventArgs.PeldeTixDeviceIdleTimeoutModeEventArgs> IdleTimeoutModeChanged;
        public event EventHandler<EventArgs.PeldeTixDeviceSyringeEventArgs> SyringeBreathCountChanged;
        public event EventHandler<EventArgs.PeldeTixDeviceSyringeEventArgs> SyringeGoalVolumeChanged;
        public event EventHandler<EventArgs.PeldeTixDeviceSyringeEventArgs> SyringeProgressChanged;
        public event EventHandler<EventArgs.PeldeTixDeviceSyringeEventArgs> SyringeFlagsChanged;
        public event EventHandler<EventArgs.PeldeTixDeviceErrorEventArgs> ReceivedVO2DeviceError;
        public event EventHandler<EventArgs.PeldeTixDeviceEventArgs> ReportingModeChanged;
        public event EventHandler<EventArgs.PeldeTixDeviceEventArgs> TankValuesChanged;

        /// <summary>
        /// Subscribes to the characteristics this handler and its parsers decode.
        /// </summary>
        public PeldeTixHandler(IBluetoothDevice device, IBluetoothService serviceInstance)
            : this(device, serviceInstance,
                BluetoothCharacteristicType.PeldeTixCommunicationIn,
                BluetoothCharacteristicType.PeldeTixCommunicationOut,
                BluetoothCharacteristicType.PeldeTixDataMeasurement,
                BluetoothCharacteristicType.PeldeTixVentilatory,
                BluetoothCharacteristicType.PeldeTixGasExchange,
                BluetoothCharacteristicType.PeldeTixEnvironment,
                BluetoothCharacteristicType.PeldeTixGasCalbiration,
                BluetoothCharacteristicType.PeldeTixFlowCalbiration,
                BluetoothCharacteristicType.VO2MemfaultData)
        {
            InitSettings();
        }

        /// <summary>
        /// Passes the handler name and the characteristic types on to the base class, so a derived
        /// handler can subscribe to its own set of characteristics.
        /// </summary>
        protected PeldeTixHandler(IBluetoothDevice device, IBluetoothService serviceInstance, params BluetoothCharacteristicType[] characteristicTypes)
            : base("VM Pro", device, serviceInstance, false, characteristicTypes)
        {
            _serviceReady = false;
            _calibrationInformation = new PeldeTixDeviceCalibrationInformation();
            InitSettings();
        }

        /// <summary>
        /// Loads the saved settings through the property setters, which write back to the service
        /// settings only when a value differs from the current field. The syringe values go
        /// straight into their fields.
        /// </summary>
        private void InitSettings()
        {
            PeldeTixSettings settings = GetServiceSettings();
            VenturiSize = settings.VenturiSize;
            MaskSize = settings.MaskSize;
            VolumeCorrectionMode = settings.VolumeCorrectionMode;
            AutoRecalibrationMode = settings.AutoRecalibrationMode;
            IdleTimeoutMode = settings.IdleTimeoutMode;
            ReportingMode = settings.ReportingMode;
            _syringeBreathCount = settings.SyringeBreathCount;
            _syringeGoalVolume = settings.SyringeGoalVolume;
        }

        /// <summary>
        /// SendCommand waits this long only once, before the first command sent while _serviceReady
        /// is false.
        /// </summary>
        private static readonly TimeSpan SEND_DELAY = TimeSpan.FromMilliseconds(200);

        public override MeasurementType[] MeasurementTypes
        {
            get
            {
                // A parser lists the types of its version. Otherwise the list is rebuilt on every
                // read and depends on the device level; before the model number is known, only the
                // base types are listed.
                var parser = GetParser();
                if (parser != null)
                {
                    return parser.GetMeasurementTypes();
                }

                // These six types are listed on every level; the checks below add more as the
                // level rises.
                var list = new List<MeasurementType> { MeasurementType.RespiratoryFrequency, MeasurementType.TidalVolume, MeasurementType.Ventilation, MeasurementType.FractionOfExpiredOxygen, MeasurementType.OxygenConsumption, MeasurementType.VentilationVO2 };
                if (HasCO2())
                {
                    list.Add(MeasurementType.FractionOfExpiredCO2);
                    list.Add(MeasurementType.CarbonDioxideProduction);
                    list.Add(MeasurementType.RespiratoryExchangeRatio);
                }

                if (HasExhaleTemp())
                {
                    list.Add(MeasurementType.FlowSensorTemp);
                }

                if (HasOxygenSensorHumidity())
                {
                    list.Add(MeasurementType.OxygenSensorHumidity);
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// The setter only stores the value. StateChanged is raised by ReceiveCommand and
        /// OnStateChanged, not here.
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
        /// A new size is also written into the service settings, so a size reported by the device
        /// replaces the saved one.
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
                // Any differing value stores STPD in both the field and the settings, so this
                // property can only ever change to STPD, the mode the device is sent (0).
                if (_volumeMode != value)
                {
                    _volumeMode = VO2VolumeCorrectionMode.STPD;
                    GetServiceSettings().VolumeCorrectionMode = VO2VolumeCorrectionMode.STPD;
                }
            }
        }

        /// <summary>
        /// Starts as Disabled. As with the volume mode, the setter stores Disabled for any value
        /// that differs, and every auto-recalibration command this class sends carries 1.
        /// </summary>
        private VO2AutoRecalibrationMode _autoRecalibrationMode = VO2AutoRecalibrationMode.Disabled;
        public VO2AutoRecalibrationMode AutoRecalibrationMode
        {
            get { return _autoRecalibrationMode; }
            private set
            {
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

        /// <summary>
        /// This one object is changed in place by ReceiveCommand and is the payload of
        /// VO2CalibrationEvent, so receivers see later changes to it too.
        /// </summary>
        public PeldeTixDeviceCalibrationInformation CalibrationInformation
        {
            get { return _calibrationInformation; }
        }

        /// <summary>
        /// Only the ambient gas calibration counts here. The property is virtual, so derived
        /// handlers may override it.
        /// </summary>
        public virtual bool IsCalibrating
        {
            get { return IsCalibratingAmbientGas; }
        }

        public virtual bool IsCalibrated
        {
            get { return IsAmbientGasCalibrated; }
        }

        /// <summary>
        /// Starts an ambient gas recalibration: through the parser when one exists, otherwise by
        /// asking the device to enter the Calibrating state.
        /// </summary>
        public void RequestRecalibration()
        {
            RequestAmbientGasRecalibration();
        }

        public void SendDFUModeCommand()
        {
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_ENTER_DFU_MODE, 0);
            ((IBluetoothDevice)Device).Peripheral.AdvertisedData.Expire();
        }

        public void RequestForceDiffpCalib()
        {
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_FORCE_DIFFP_CALIB, 0);
        }

        /// <summary>
        /// Each value that differs from the handler's copy is stored and then sent as its own
        /// command. Values that are equal send nothing, so applying the same settings again writes
        /// nothing to the device.
        /// </summary>
        public override bool OnSettingsUpdated(IDeviceSetting value)
        {
            base.OnSettingsUpdated(value);

            if (value is PeldeTixSettings)
            {
                PeldeTixSettings settings = value as PeldeTixSettings;
                if (settings.VenturiSize != VenturiSize)
                {
                    VenturiSize = settings.VenturiSize;
                    SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_VENTURI_SIZE, (byte)settings.VenturiSize);
                }

                if (settings.MaskSize != MaskSize)
                {
                    MaskSize = settings.MaskSize;
                    SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_MASK_SIZE, (byte)settings.MaskSize);
                }

                if (settings.VolumeCorrectionMode != VolumeCorrectionMode)
                {
                    VolumeCorrectionMode = settings.VolumeCorrectionMode;
                    // The volume correction command always carries 0, whatever the settings hold.
                    SendCommand(PeldeTixDeviceCommandType.VM_BLE_DEPRECATED_1, 0);
                }

                if (settings.AutoRecalibrationMode != AutoRecalibrationMode)
                {
                    AutoRecalibrationMode = settings.AutoRecalibrationMode;
                    // The auto-recalibration command always carries 1, whatever the settings hold.
                    SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_AUTO_RECALIB_MODE, 1);
                }

                if (settings.IdleTimeoutMode != IdleTimeoutMode)
                {
                    IdleTimeoutMode = settings.IdleTimeoutMode;
                    SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_IDLE_TIMEOUT_MODE, (byte)settings.IdleTimeoutMode);
                }

                // Reporting mode goes only to versions that know it; the syringe values are sent
                // when a flow calibration starts.
                if (settings.ReportingMode != ReportingMode)
                {
                    ReportingMode = settings.ReportingMode;
                    // The new reporting mode is stored either way, but it is only sent to a
                    // version that supports it.
                    if (SupportsReportingMode())
                    {
                        SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_VOLUME_CALC_MODE, (ushort)settings.ReportingMode);
                    }
                }

                // Syringe values are taken without a command. They reach the device when a syringe
                // calibration starts.
                _syringeBreathCount = settings.SyringeBreathCount;
                _syringeGoalVolume = settings.SyringeGoalVolume;

                // True tells the caller the settings were handled here; any other setting type
                // returns false.
                return true;
            }

            return false;
        }

        #region Handle Data Methods

        /// <summary>
        /// Decodes one packet. With a parser, the packet and the athlete weight go to it; otherwise
        /// the switch decodes by characteristic type and the level from GetDeviceVersion. Packets
        /// are dropped while the handler is disposed or disabled, or when the serial number is on
        /// the black list.
        /// </summary>
        protected override void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data)
        {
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
            // Athlete weight in kilograms, or 0 when there is no session, no athlete or no
            // positive weight. Pounds are converted, for example 176 lb gives about 79.8 kg.
            float athleteWeight = 0;
            if (s != null)
            {
                if (s.AthleteForSession != null)
                {
                    athleteWeight = s.AthleteForSession.Weight;
                    if (athleteWeight > 0 && s.AthleteForSession.WeightUnit == WeightUnit.Pound)
                    {
                        athleteWeight = MeasurementUnitConverter.Pound.ToKilograms(athleteWeight);
                    }
                }
            }

            var parser = GetParser();
            if (parser != null)
            {
                parser.OnHandleValue(dataType, data, athleteWeight);
                return;
            }

            switch (dataType)
            {
                case BluetoothCharacteristicType.PeldeTixCommunicationOut:
                    // From level 3 on, replies carry a little-endian 16-bit value: bytes {command,
                    // 0x2C, 0x01} give 0x012C = 300. Older replies carry one byte. Shorter packets
                    // are ignored.
                    if (HasInt16ComOut())
                    {
                        if (data.Length > 2)
                        {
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
                    // A packet that parses to the default value counts as empty and produces no
                    // batch.
                    PeldeTixMeasurementData val = PeldeTixMeasurementData.Parse(data, GetDeviceVersion());
                    if (val.Equals(default(PeldeTixMeasurementData)))
                    {
                        return;
                    }
                    MeasurementValueBatch measurements = CreateMeasurementBatch();
                    measurements.Add(MeasurementType.RespiratoryFrequency, val.Rf);
                    measurements.Add(MeasurementType.TidalVolume, val.Tv);
                    measurements.Add(MeasurementType.Ventilation, val.Ve);
                    // The three oxygen values are left out only when FeO2 and VO2 both equal 22;
                    // if either one differs, all three are added.
                    if (Math.Abs(val.FeO2 - 22f) > double.Epsilon || Math.Abs(val.VO2 - 22f) > double.Epsilon)
                    {
                        measurements.Add(MeasurementType.FractionOfExpiredOxygen, val.FeO2);
                        measurements.Add(MeasurementType.OxygenConsumption, val.VO2);
                        measurements.Add(MeasurementType.VentilationVO2, val.VentilationVO2);
                        if (s != null)
                        {
                            // Per-weight VO2 is added only when a session exists and the weight is
                            // positive. It is rounded to one decimal, so VO2 3000 with 75 kg gives
                            // 40.0.
                            val.VO2ByWeight = 0;
                            if (athleteWeight > 0)
                            {
                                val.VO2ByWeight = (float)Math.Round(((double)val.VO2 / athleteWeight), 1);
                                measurements.Add(MeasurementType.OxygenConsumptionByWeight, val.VO2ByWeight);
                            }
                        }
                    }

                    if (HasExhaleTemp())
                    {
                        measurements.Add(MeasurementType.FlowSensorTemp, val.ExhaleTemp);
                    }

                    if (HasOxygenSensorHumidity())
                    {
                        measurements.Add(MeasurementType.OxygenSensorHumidity, val.OxygenSensorHumidity);
                    }

                    RaiseMeasurementReceived(measurements);
                    break;
                case BluetoothCharacteristicType.PeldeTixVentilatory:
                    MeasurementValueBatch batch = CreateMeasurementBatch();
                    // The time is recorded before the empty check, so even an empty ventilatory
                    // packet moves the time that later gas and environment batches use.
                    elapsedTimeDuringVentilatoryMeasurement = batch.Time;
                    latestVentilatoryMeasurement = PeldeTixMeasurementVentilatory.Parse(data, GetDeviceVersion());
                    if (latestVentilatoryMeasurement.Equals(default(PeldeTixMeasurementVentilatory)))
                    {
                        return;
                    }
                    batch.Add(MeasurementType.RespiratoryFrequency, latestVentilatoryMeasurement.Rf);
                    batch.Add(MeasurementType.TidalVolume, latestVentilatoryMeasurement.Tv);
                    batch.Add(MeasurementType.Ventilation, latestVentilatoryMeasurement.Ve);
                    RaiseMeasurementReceived(batch);
                    break;
                case BluetoothCharacteristicType.PeldeTixGasExchange:
                    latestGasExchangeMeasurement = PeldeTixMeasurementGasExchange.Parse(data, GetDeviceVersion());
                    if (latestGasExchangeMeasurement.Equals(default(PeldeTixMeasurementGasExchange)))
                    {
                        return;
                    }

                    // Reuses the ventilatory time instead of taking a new one, so the gas values
                    // share the breath's timestamp.
                    MeasurementValueBatch gasExchangeBatch = CreateMeasurementBatch(elapsedTimeDuringVentilatoryMeasurement);
                    gasExchangeBatch.Add(MeasurementType.FractionOfExpiredOxygen, latestGasExchangeMeasurement.FeO2);
                    gasExchangeBatch.Add(MeasurementType.OxygenConsumption, latestGasExchangeMeasurement.VO2);
                    // Both per-weight values are reset first, so they stay 0 when no weight is
                    // known.
                    latestGasExchangeMeasurement.VO2ByWeight = 0f;
                    latestGasExchangeMeasurement.VCO2ByWeight = 0f;
                    if (Math.Abs(athleteWeight) > double.Epsilon)
                    {
                        latestGasExchangeMeasurement.VO2ByWeight = (float)Math.Round(((double)latestGasExchangeMeasurement.VO2 / athleteWeight), 1);
                        gasExchangeBatch.Add(MeasurementType.OxygenConsumptionByWeight, latestGasExchangeMeasurement.VO2ByWeight);
                    }

                    // The CO2 fraction, CO2 production, their per-weight value and the exchange
                    // ratio VCO2/VO2 are added only when VCO2 is nonzero; a zero VCO2 adds none of
                    // them.
                    if (Math.Abs(latestGasExchangeMeasurement.VCO2) > double.Epsilon)
                    {
                        gasExchangeBatch.Add(MeasurementType.FractionOfExpiredCO2, latestGasExchangeMeasurement.FeCO2);
                        gasExchangeBatch.Add(MeasurementType.CarbonDioxideProduction, latestGasExchangeMeasurement.VCO2);
                        if (Math.Abs(athleteWeight) > double.Epsilon)
                        {
                            latestGasExchangeMeasurement.VCO2ByWeight = (float)Math.Round(((double)latestGasExchangeMeasurement.VCO2 / athleteWeight), 1);
                            gasExchangeBatch.Add(MeasurementType.CarbonDioxideProductionByWeight, latestGasExchangeMeasurement.VCO2ByWeight);
                        }

                        // respiratory quotient  VCO2/VO2
                        float breathingRespQuotientValue = latestGasExchangeMeasurement.VCO2 / latestGasExchangeMeasurement.VO2;
                        gasExchangeBatch.Add(MeasurementType.RespiratoryExchangeRatio, breathingRespQuotientValue);
                    }

                    // VO2 is scaled by 0.001 before the division, so Ve 60 with VO2 3000 gives 60
                    // / 3 = 20. A NaN or zero VO2 skips the value.
                    if (!Single.IsNaN(latestGasExchangeMeasurement.VO2) && Math.Abs(latestGasExchangeMeasurement.VO2) > double.Epsilon)
                    {
                        var ventilation_VO2 = (float)(latestVentilatoryMeasurement.Ve / (latestGasExchangeMeasurement.VO2 * 0.001));
                        gasExchangeBatch.Add(MeasurementType.VentilationVO2, ventilation_VO2);
                    }

                    RaiseMeasurementReceived(gasExchangeBatch);
                    break;
                case BluetoothCharacteristicType.PeldeTixEnvironment:
                    latestEnvironmentMeasurement = PeldeTixMeasurementEnvironment.Parse(data, GetDeviceVersion());
                    if (latestEnvironmentMeasurement.Equals(default(PeldeTixMeasurementEnvironment)))
                    {
                        return;
                    }
                    // Environment values share the ventilatory timestamp. AmbientCO2 is added only
                    // when it is nonzero.
                    MeasurementValueBatch environmentBatch = CreateMeasurementBatch(elapsedTimeDuringVentilatoryMeasurement);
                    environmentBatch.Add(MeasurementType.AmbientPressure, latestEnvironmentMeasurement.Pressure);
                    environmentBatch.Add(MeasurementType.FlowSensorTemp, latestEnvironmentMeasurement.Temperature);
                    environmentBatch.Add(MeasurementType.OxygenSensorHumidity, latestEnvironmentMeasurement.Humidity);
                    environmentBatch.Add(MeasurementType.AmbientO2, latestEnvironmentMeasurement.AmbientO2);
                    if (Math.Abs(latestEnvironmentMeasurement.AmbientCO2) > double.Epsilon)
                    {
                        environmentBatch.Add(MeasurementType.AmbientCO2, latestEnvironmentMeasurement.AmbientCO2);
                    }

                    RaiseMeasurementReceived(environmentBatch);
                    break;
            }
        }

        /// <summary>
        /// int.MinValue means the level has not been worked out yet.
        /// </summary>
        private int _devVersion = int.MinValue;

        /// <summary>
        /// Maps the model number "major.minor.patch" to a level for the Has... checks. "0.18.x"
        /// gives 1 and any other "0.x.x" gives 0. "1.2.x" and "1.3.x" give 2, "1.4.x" gives 3 and
        /// any other "1.x.x" gives 1. "2.x.x" gives 4. A missing model number, or one without three
        /// parts, returns 0 uncached and is tried again on the next call.
        /// </summary>
        private int GetDeviceVersion()
        {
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

                // Any major part other than 0, 1 or 2 leaves the sentinel in place. int.MinValue
                // is then returned, and every Has... check is false.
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
        /// Levels add features: 1 adds flow sensor temperature, oxygen sensor humidity and auto
        /// calibration; 2 adds gas calibration options; 3 adds 16-bit replies; 4 adds CO2.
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

        /// <summary>
        /// OnHandleValue checks the device serial number against this list on every packet.
        /// </summary>
        private readonly PeldeTixBlackListHelper blackListHelper = new PeldeTixBlackListHelper();

        /// <summary>
        /// Writes one command to the communication input, framed by the parser of the device's
        /// version; older firmware takes two bytes, the command followed by a one-byte value.
        /// </summary>
        public bool SendCommand(PeldeTixDeviceCommandType commandType, ushort value = 0)
        {
            if (_communicationInputCharacteristic == null)
            {
                Log.Error("PeldeTix: communication input is null");
                return false;
            }

            // The first command blocks the calling thread for SEND_DELAY (200 ms); later commands
            // go out at once.
            if (!_serviceReady)
            {
                Task.Delay(SEND_DELAY).Wait();
                _serviceReady = true;
            }

            var parser = GetParser();
            // Without a parser only the low byte of the value is sent, so 300 goes out as 44.
            var bytes = parser != null
                ? parser.PrepCommand(commandType, value)
                : new byte[] { (byte)commandType, (byte)value };
            _communicationInputCharacteristic.WriteValue(bytes);

            // True means the bytes were handed to the characteristic.
            return true;
        }

        /// <summary>
        /// Applies one reply from firmware without a parser to the handler's state and raises the
        /// matching event on the main thread. Unknown commands are logged.
        /// </summary>
        private void ReceiveCommand(PeldeTixDeviceCommandType commandType, ushort value)
        {
            switch (commandType)
            {
                case PeldeTixDeviceCommandType.VM_BLE_SET_STATE:
                case PeldeTixDeviceCommandType.VM_BLE_GET_STATE:
                {
                    // Bit 2 of the state reply is the persisted-calibration flag. The value 6
                    // gives calibrated with state 2, and 1 gives not calibrated with state 1. The
                    // rest is cut to one byte before the cast.
                    int persistedCalibrationMask = 4;
                    GetDeviceVersion();
                    // Flag indicates device has persisted calibration
                    bool calibrated = (value & persistedCalibrationMask) != 0;
                    value = (byte)(value & ~persistedCalibrationMask);
                    PeldeTixDeviceState newState = (PeldeTixDeviceState) value;
                    if (CalibrationInformation.IsCalibrated != calibrated)
                    {
                        CalibrationInformation.IsCalibrated = calibrated;
                    }
                    // Progress is kept only while the device is in the Calibrating state.
                    if (newState != PeldeTixDeviceState.Calibrating)
                    {
                        CalibrationInformation.CalibrationProgress = 0; // Reset statistics
                    }

                    // The state is stored before the calibration message and StateChanged go out,
                    // so both see the new state.
                    State = newState;
                    NotifyUpdateCalibrationState();
                    ThreadHelper.RunOnMainThread(() => { StateChanged?.Invoke(this, new EventArgs.PeldeTixDeviceStateEventArgs(State)); });
                    break;
                }

                case PeldeTixDeviceCommandType.VM_BLE_GET_CALIB_PROGRESS:
                    // Clamped to the range 0 to 100, so a reported 150 becomes 100.
                    CalibrationInformation.CalibrationProgress = Math.Min(Math.Max((int)value, 0), 100);
                    NotifyUpdateCalibrationState();
                    break;
                case PeldeTixDeviceCommandType.VM_BLE_GET_VENTURI_SIZE:
                    VenturiSize = EnumUtil.Convert(value, VO2VenturiSize.Medium);
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        VenturiSizeChanged?.Invoke(this, new EventArgs.PeldeTixDeviceVenturiSizeEventArgs(VenturiSize));
                    });
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_GET_MASK_SIZE:
                    MaskSize = EnumUtil.Convert(value, VO2MaskSize.Small);
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        MaskSizeChanged?.Invoke(this, new EventArgs.PeldeTixDeviceMaskSizeEventArgs(MaskSize));
                    });
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_DEPRECATED_2:
                    VolumeCorrectionMode = EnumUtil.Convert(value, VO2VolumeCorrectionMode.STPD);
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        VolumeCorrectionModeChanged?.Invoke(this, VolumeCorrectionMode);
                    });
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_GET_IDLE_TIMEOUT_MODE:
                    IdleTimeoutMode = EnumUtil.Convert(value, VO2IdleTimeoutModes.Enabled);
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        IdleTimeoutModeChanged?.Invoke(this, new EventArgs.PeldeTixDeviceIdleTimeoutModeEventArgs(IdleTimeoutMode));
                    });
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_GET_AUTO_RECALIB_MODE:
                    AutoRecalibrationMode = EnumUtil.Convert(value, VO2AutoRecalibrationMode.Enabled);
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        AutorecalibrationModeChanged?.Invoke(this, AutoRecalibrationMode);
                    });
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_ERROR:
                    new DeviceError(value);
                    // Forwards the code to OnDeviceErrorReceived, which raises both the generic
                    // error event and the analyzer error event.
                    OnDeviceErrorReceived(value);
                    break;

                case PeldeTixDeviceCommandType.VM_BLE_BREATH_STATE_CHANGED:
                    BreathState newBreathState;
                    // Values other than 0, 1 and 2 are ignored, and a repeat of the current breath
                    // state raises nothing.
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
                    
                    _breathState = newBreathState;
                    ThreadHelper.RunOnMainThread(() => { BreathStateChanged?.Invoke(this, new EventArgs.PeldeTixDeviceBreathStateEventArgs(_breathState)); });
                    break;

                default:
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
            // No command is sent while the device is disconnected. The new state goes out as one
            // byte.
            if (Device.IsDisconnected)
            {
                return false;
            }

            return SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_STATE, (byte)newState);
        }

        protected override void OnBluetoothCharacteristicDiscovered(IBluetoothCharacteristic characteristic)
        {
            base.OnBluetoothCharacteristicDiscovered(characteristic);

            // Keeps the communication input once it is found, because every command is written
            // through it.
            if (characteristic.Type == BluetoothCharacteristicType.PeldeTixCommunicationIn)
            {
                _communicationInputCharacteristic = characteristic;
            }
        }

        protected override void OnHandleSubscriptionChanged(IBluetoothCharacteristic characteristic)
        {
            // Runs only when notifications are switched on. Subscribing to the communication
            // output starts the exchange with the device.
            if (!characteristic.IsNotifying)
            {
                return;
            }

            if (characteristic.Type == BluetoothCharacteristicType.PeldeTixCommunicationOut)
            {
                // A parser sends what its version understands instead.
                var parser = GetParser();
                if (parser != null)
                {
                    parser.SendInitialConnectionCommands(GetServiceSettings());
                    return;
                }

                // Without a parser, the state is requested first and then the saved sizes and
                // modes are pushed, each as its own command. The first of these commands pays
                // SEND_DELAY.
                SendCommand(PeldeTixDeviceCommandType.VM_BLE_GET_STATE, 0);
                PeldeTixSettings settings = GetServiceSettings();
                SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_VENTURI_SIZE, (byte)settings.VenturiSize);
                SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_MASK_SIZE, (byte)settings.MaskSize);
                SendCommand(PeldeTixDeviceCommandType.VM_BLE_DEPRECATED_1, 0);
                SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_AUTO_RECALIB_MODE, 1);
                SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_IDLE_TIMEOUT_MODE, (byte)settings.IdleTimeoutMode);
            }
        }

        #endregion

        #region Versions and parsers

        /// <summary>
        /// Unknown until the device information has been read; it is then fixed for the life of the
        /// handler.
        /// </summary>
        public PeldeTixDeviceVersion DeviceVersion
        {
            get
            {
                // The version is not cached while the model number is empty, so Unknown is
                // returned and the lookup is retried on the next read.
                if (_deviceVersion == null)
                {
                    var modelNumber = Device?.Information?.ModelNumber;
                    if (string.IsNullOrEmpty(modelNumber))
                    {
                        return PeldeTixDeviceVersion.Unknown;
                    }
                    _deviceVersion = PeldeTixDeviceVersionHelper.FromModelNumber(modelNumber);
                }
                return _deviceVersion.Value;
            }
        }

        private PeldeTixParserBase GetParser()
        {
            // The first call after the model number is known creates the parser, and later calls
            // return the same instance. The result is null while the version has no parser.
            if (_parser == null && PeldeTixDeviceVersionHelper.HasParser(DeviceVersion))
            {
                _parser = CreateParser(DeviceVersion);
            }
            return _parser;
        }

        /// <summary>
        /// 1.6 keeps the 1.5 protocol; 2.0 adds CO2, tank calibration and reporting modes.
        /// </summary>
        private PeldeTixParserBase CreateParser(PeldeTixDeviceVersion version)
        {
            // The checks run from oldest to newest using the order of the enum. Versions up to
            // V1_3 get the 1.3 parser and V1_4 gets its own. Versions after V1_4 and below V2_0
            // get the 1.5 parser, and V2_0 or later gets the 2.0 parser.
            if (version <= PeldeTixDeviceVersion.V1_3)
            {
                return new V1_3.PeldeTixParser_V1_3(this);
            }
            if (version == PeldeTixDeviceVersion.V1_4)
            {
                return new V1_4.PeldeTixParser_V1_4(this);
            }
            if (version < PeldeTixDeviceVersion.V2_0)
            {
                return new V1_5.PeldeTixParser_V1_5(this);
            }
            return new V2_0.PeldeTixParser_V2_0(this);
        }

        /// <summary>
        /// Each Supports... check asks PeldeTixDeviceVersionHelper about DeviceVersion, so the
        /// answer depends on the model number having been read.
        /// </summary>
        public bool SupportsFlowCalibration() => PeldeTixDeviceVersionHelper.SupportsFlowCalibration(DeviceVersion);

        public bool SupportsAmbientGasCalibration() => PeldeTixDeviceVersionHelper.SupportsAmbientGasCalibration(DeviceVersion);

        public bool SupportsMemfaultReporting() => PeldeTixDeviceVersionHelper.SupportsMemfaultReporting(DeviceVersion);

        public bool SupportsGasTankCalibration() => PeldeTixDeviceVersionHelper.SupportsGasTankCalibration(DeviceVersion);

        public bool SupportsAutomaticAmbientGasCalibration() => PeldeTixDeviceVersionHelper.SupportsAutomaticAmbientGasCalibration(DeviceVersion);

        private bool SupportsReportingMode() => PeldeTixDeviceVersionHelper.SupportsReportingMode(DeviceVersion);

        #endregion

        #region Calibration and device state

        /// <summary>
        /// Ambient gas calibration state as the parsers report it.
        /// </summary>
        public PeldeTixDeviceGasCalibInfo GasCalibInfo { get; } = new PeldeTixDeviceGasCalibInfo();

        public VO2ReportingMode ReportingMode
        {
            get { return _reportingMode; }
            private set
            {
                if (_reportingMode != value)
                {
                    _reportingMode = value;
                    // A mode reported by the device is also written into the service settings.
                    GetServiceSettings().ReportingMode = value;
                }
            }
        }

        /// <summary>
        /// No version reports volumes with the Haldane transform applied.
        /// </summary>
        public bool HaldaneTransformApplied => false;

        public PeldeTixDeviceSubState SubState => _subState;

        public float SyringeGoalVolume => _syringeGoalVolume;

        public int SyringeBreathCount => _syringeBreathCount;

        public VO2SyringeVenturiFlags SyringeFlags => _syringeFlags;

        public float SyringeProgress => _syringeProgress;

        public SyringeCalibrationMetrics? SyringeCalibrationMetrics { get; private set; }

        public GasCalibrationMetrics? GasCalibrationMetrics { get; private set; }

        public TankCalibrationMetrics? TankCalibrationMetrics { get; private set; }

        public double TankPressure { get; private set; }

        public double TankO2Percentage { get; private set; }

        public double TankCO2Percentage { get; private set; }

        public TankCalibrationState TankState => _tankState;

        /// <summary>
        /// Each calibration kind is tied to one device state: Calibrating for ambient gas,
        /// CalibrateFlowSensor for the syringe and CalibrateTank for the tank.
        /// </summary>
        public bool IsCalibratingAmbientGas => State == PeldeTixDeviceState.Calibrating;

        /// <summary>
        /// Parser versions answer from GasCalibInfo; older versions answer from the calibrated flag
        /// in CalibrationInformation.
        /// </summary>
        public bool IsAmbientGasCalibrated => GetParser() != null ? GasCalibInfo.IsCalibrated : CalibrationInformation.IsCalibrated;

        public bool IsCalibratingSyringe => State == PeldeTixDeviceState.CalibrateFlowSensor;

        /// <summary>
        /// The device keeps one flag per venturi size, so the flow is calibrated for the size in
        /// use only.
        /// </summary>
        public bool IsSyringeCalibrated => _syringeFlags.HasFlag(VenturiSize.GetSyringeFlag());

        public bool IsCalibratingTank => State == PeldeTixDeviceState.CalibrateTank;

        /// <summary>
        /// False until a tank result has arrived, and false when that result is not valid.
        /// </summary>
        public bool IsTankCalibrated => TankCalibrationMetrics?.IsValid == true;

        public void BeginOneLitreSyringeCalibration()
        {
            // The one-litre and three-litre calibrations both use DefaultSyringeBreathCount and
            // differ only in the goal volume, 1 or 3.
            BeginSyringeCalibration(PeldeTixSettings.DefaultSyringeBreathCount, 1f);
        }

        public void BeginThreeLitreSyringeCalibration()
        {
            BeginSyringeCalibration(PeldeTixSettings.DefaultSyringeBreathCount, 3f);
        }

        /// <summary>
        /// The goal is stored with the settings, so a later recalibration uses the same syringe.
        /// </summary>
        private void BeginSyringeCalibration(int breathCount, float goalVolume)
        {
            // The settings and the syringe events are updated first, with progress reset to 0,
            // before the parser starts. Without a parser only the settings and the events change.
            var settings = GetServiceSettings();
            settings.SyringeBreathCount = breathCount;
            settings.SyringeGoalVolume = goalVolume;
            OnSyringeBreathCountChanged(breathCount);
            OnSyringeVolumeChanged(goalVolume);
            OnSyringeProgressChanged(0);
            GetParser()?.StartSyringeCalibration(breathCount, goalVolume);
        }

        public void BeginTankCalibration(double o2Percent, double co2Percent)
        {
            // The percentages are stored and announced even without a parser; only a parser tells
            // the device.
            TankO2Percentage = o2Percent;
            TankCO2Percentage = co2Percent;
            RaiseTankValuesChanged();
            GetParser()?.StartTankCalibration(o2Percent, co2Percent);
        }

        public void RequestTankValues()
        {
            // Does nothing without a parser.
            GetParser()?.RequestTankValues();
        }

        public void RequestAmbientGasRecalibration()
        {
            var parser = GetParser();
            if (parser != null)
            {
                parser.SetState(PeldeTixDeviceState.Calibrating);
                return;
            }
            RequestChangeState(PeldeTixDeviceState.Calibrating);
        }

        /// <summary>
        /// Only asks the device again: the syringe events were raised when the calibration began,
        /// and the flow page calls this from its own syringe-event handler.
        /// </summary>
        public void RequestFlowRecalibration()
        {
            GetParser()?.StartSyringeCalibration(SyringeBreathCount, SyringeGoalVolume);
        }

        public string GetAmbientGasCalibrationProgressString()
        {
            // Parser versions take the text from GasCalibInfo; older versions take it from
            // CalibrationInformation.
            return GetParser() != null
                ? GasCalibInfo.GetGasCalibrationProgressString()
                : CalibrationInformation.GetSafeCalibrationProgressString();
        }

        public string GetFlowCalibrationProgressString()
        {
            // Math.Round uses banker's rounding by default, so 42.5 shows as 42 and 43.5 as 44.
            return $"Calibrating: {Math.Round(SyringeProgress)}%";
        }

        /// <summary>
        /// A calibration left running (for example by a page closed half way) is ended by
        /// returning the device to Idle.
        /// </summary>
        public void EnsureNotStuckInSyringeCalibrationState()
        {
            if (IsCalibratingSyringe)
            {
                RequestChangeState(PeldeTixDeviceState.Idle);
            }
        }

        public void EnsureNotStuckInTankCalibrationState()
        {
            // Same as the syringe case, but for the tank calibration state.
            if (IsCalibratingTank)
            {
                RequestChangeState(PeldeTixDeviceState.Idle);
            }
        }

        /// <summary>
        /// From 2.0 the device has to be told to start recording.
        /// </summary>
        public override async Task<bool> StartRecordingAsync()
        {
            // The parser is told first, then the base class starts recording.
            GetParser()?.StartRecording();
            return await base.StartRecordingAsync();
        }

        /// <summary>
        /// Called by the parsers. Each of these callbacks stores the value and raises its event on
        /// the main thread with the value it was given.
        /// </summary>
        internal void OnStateChanged(PeldeTixDeviceState state)
        {
            State = state;
            ThreadHelper.RunOnMainThread(() => StateChanged?.Invoke(this, new EventArgs.PeldeTixDeviceStateEventArgs(state)));
        }

        internal void OnBreathStateChanged(BreathState state)
        {
            // Unlike ReceiveCommand, this raises the event even when the breath state did not
            // change.
            _breathState = state;
            ThreadHelper.RunOnMainThread(() => BreathStateChanged?.Invoke(this, new EventArgs.PeldeTixDeviceBreathStateEventArgs(state)));
        }

        internal void OnVenturiSizeChanged(VO2VenturiSize size)
        {
            VenturiSize = size;
            ThreadHelper.RunOnMainThread(() => VenturiSizeChanged?.Invoke(this, new EventArgs.PeldeTixDeviceVenturiSizeEventArgs(size)));
        }

        internal void OnMaskSizeChanged(VO2MaskSize size)
        {
            MaskSize = size;
            ThreadHelper.RunOnMainThread(() => MaskSizeChanged?.Invoke(this, new EventArgs.PeldeTixDeviceMaskSizeEventArgs(size)));
        }

        internal void OnIdleTimeoutModeChanged(VO2IdleTimeoutModes mode)
        {
            IdleTimeoutMode = mode;
            ThreadHelper.RunOnMainThread(() => IdleTimeoutModeChanged?.Invoke(this, new EventArgs.PeldeTixDeviceIdleTimeoutModeEventArgs(mode)));
        }

        internal void OnReportingModeChanged(VO2ReportingMode mode)
        {
            ReportingMode = mode;
            ThreadHelper.RunOnMainThread(() => ReportingModeChanged?.Invoke(this, new EventArgs.PeldeTixDeviceEventArgs()));
        }

        internal void OnSyringeBreathCountChanged(int breathCount)
        {
            // The syringe callbacks store one value and then raise an event carrying all four
            // syringe values.
            _syringeBreathCount = breathCount;
            RaiseSyringeEvent(() => SyringeBreathCountChanged);
        }

        internal void OnSyringeVolumeChanged(float volume)
        {
            _syringeGoalVolume = volume;
            RaiseSyringeEvent(() => SyringeGoalVolumeChanged);
        }

        internal void OnSyringeFlagsChanged(VO2SyringeVenturiFlags flags)
        {
            _syringeFlags = flags;
            RaiseSyringeEvent(() => SyringeFlagsChanged);
        }

        internal void OnSyringeProgressChanged(float progress)
        {
            _syringeProgress = progress;
            RaiseSyringeEvent(() => SyringeProgressChanged);
        }

        /// <summary>
        /// The event delegate is read inside the main-thread action, so handlers added or removed
        /// before that action runs are taken into account. The arguments are fixed when this method
        /// is called.
        /// </summary>
        private void RaiseSyringeEvent(Func<EventHandler<EventArgs.PeldeTixDeviceSyringeEventArgs>> handler)
        {
            var args = new EventArgs.PeldeTixDeviceSyringeEventArgs(_syringeBreathCount, _syringeGoalVolume, _syringeProgress, _syringeFlags);
            ThreadHelper.RunOnMainThread(() => handler()?.Invoke(this, args));
        }

        /// <summary>
        /// A calibration result means the ambient gas is calibrated, also on versions whose state
        /// reply carries no calibrated flag.
        /// </summary>
        internal void OnGasCalibrationChanged(GasCalibrationMetrics metrics)
        {
            // Stores the metrics, marks GasCalibInfo calibrated and sends VO2GasCalibrationEvent
            // with that shared object on the main thread.
            GasCalibrationMetrics = metrics;
            GasCalibInfo.IsCalibrated = true;
            var info = GasCalibInfo;
            ThreadHelper.RunOnMainThread(() => MessageHelper.Send(new VO2GasCalibrationEvent(info), this));
        }

        internal void OnSyringeCalibrationChanged(SyringeCalibrationMetrics metrics)
        {
            SyringeCalibrationMetrics = metrics;
        }

        internal void OnTankCalibrationChanged(TankCalibrationMetrics metrics)
        {
            // The calibration message is sent first, then TankValuesChanged is raised.
            TankCalibrationMetrics = metrics;
            ThreadHelper.RunOnMainThread(() => MessageHelper.Send(new VO2TankCalibrationEvent(metrics.IsValid), this));
            RaiseTankValuesChanged();
        }

        internal void OnTankPressureChanged(ushort psi)
        {
            // Stored as given in psi, widened to double.
            TankPressure = psi;
            RaiseTankValuesChanged();
        }

        internal void OnTankStateChanged(TankCalibrationState state)
        {
            _tankState = state;
            RaiseTankValuesChanged();
        }

        private void RaiseTankValuesChanged()
        {
            ThreadHelper.RunOnMainThread(() => TankValuesChanged?.Invoke(this, new EventArgs.PeldeTixDeviceEventArgs()));
        }

        /// <summary>
        /// An error reported by the device goes to the device's error list and to the pages that
        /// watch the analyzer.
        /// </summary>
        internal void OnDeviceErrorReceived(int errorCode)
        {
            // Raises the base class's device error first, then the analyzer error event on the
            // main thread.
            RaiseDeviceErrorReceived(errorCode);
            var error = new DeviceError(errorCode);
            ThreadHelper.RunOnMainThread(() => ReceivedVO2DeviceError?.Invoke(this, new EventArgs.PeldeTixDeviceErrorEventArgs(error)));
        }

        #endregion

        /// <summary>
        /// Sends VO2CalibrationEvent only from level 1 on. Level 0 or an unknown level sends
        /// nothing.
        /// </summary>
        private void NotifyUpdateCalibrationState()
        {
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
            // Marks the calibration held in CalibrationInformation as lost and announces it, then
            // drops the command channel and all subscribers. A later SendCommand logs an error and
            // returns false.
            base.OnDispose(disposing);

            CalibrationInformation.IsCalibrated = false;
            NotifyUpdateCalibrationState();
            _serviceReady = false;
            _communicationInputCharacteristic = null;

            StateChanged = null;
            BreathStateChanged = null;
            VenturiSizeChanged = null;
            MaskSizeChanged = null;
            VolumeCorrectionModeChanged = null;
            AutorecalibrationModeChanged = null;
            IdleTimeoutModeChanged = null;
            SubStateChanged = null;
            SyringeBreathCountChanged = null;
            SyringeGoalVolumeChanged = null;
            SyringeProgressChanged = null;
            SyringeFlagsChanged = null;
            ReceivedVO2DeviceError = null;
            ReportingModeChanged = null;
            TankValuesChanged = null;
        }
    }
}
