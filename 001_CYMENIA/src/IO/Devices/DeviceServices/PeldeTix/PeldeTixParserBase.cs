using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Core.Message;
using CYMENIA.IO.Bluetooth;
using CYMENIA.Threading;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    /// <summary>
    /// One protocol version of the analyzer. A parser turns the notifications of the PeldeTix
    /// service into measurement batches and device state, and frames the commands sent back. It
    /// keeps no device state of its own beyond what a version needs to combine packets: state,
    /// sizes, calibration results and syringe values live in the handler, which raises the events.
    /// </summary>
    public abstract class PeldeTixParserBase
    {
        protected static readonly MeasurementType[] measurementTypesO2Only = new[]
        {
            MeasurementType.RespiratoryFrequency,
            MeasurementType.TidalVolume,
            MeasurementType.Ventilation,
            MeasurementType.FractionOfExpiredOxygen,
            MeasurementType.OxygenConsumption,
            MeasurementType.OxygenConsumptionByWeight,
            MeasurementType.AmbientPressure,
            MeasurementType.FlowSensorTemp,
            MeasurementType.OxygenSensorHumidity,
            MeasurementType.EqO2,
            MeasurementType.OxygenConsumptionCalorie
        };

        protected static readonly MeasurementType[] measurementTypesO2AndCO2Only = new[]
        {
            MeasurementType.RespiratoryFrequency,
            MeasurementType.TidalVolume,
            MeasurementType.Ventilation,
            MeasurementType.FractionOfExpiredOxygen,
            MeasurementType.FractionOfExpiredCO2,
            MeasurementType.OxygenConsumption,
            MeasurementType.CarbonDioxideProduction,
            MeasurementType.OxygenConsumptionByWeight,
            MeasurementType.CarbonDioxideProductionByWeight,
            MeasurementType.RespiratoryExchangeRatio,
            MeasurementType.AmbientPressure,
            MeasurementType.FlowSensorTemp,
            MeasurementType.OxygenSensorHumidity,
            MeasurementType.EqO2,
            MeasurementType.EqCO2,
            MeasurementType.OxygenConsumptionCalorie
        };

        protected readonly PeldeTixHandler _handler;

        protected PeldeTixParserBase(PeldeTixHandler handler)
        {
            _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        #region Version specific

        public abstract MeasurementType[] GetMeasurementTypes();

        /// <summary>
        /// athleteWeight is in kilograms, 0 when unknown; per-weight values are then 0.
        /// </summary>
        public abstract void OnHandleValue(BluetoothCharacteristicType dataType, byte[] data, float athleteWeight);

        /// <summary>
        /// The bytes written to the communication input characteristic for one command.
        /// </summary>
        public abstract byte[] PrepCommand(PeldeTixDeviceCommandType command, ushort value = 0);

        /// <summary>
        /// Sent once the device can answer: pushes the stored settings, then asks for the state.
        /// </summary>
        public abstract void SendInitialConnectionCommands(PeldeTixSettings settings);

        public abstract void StartSyringeCalibration(int breathCount, float goalVolume);

        /// <summary>
        /// Versions before 2.0 record as soon as they are connected.
        /// </summary>
        public virtual void StartRecording()
        {
        }

        public virtual void SetSyringeGoalVolume(float volume)
        {
        }

        /// <summary>
        /// Only 2.0 has a gas tank calibration.
        /// </summary>
        public virtual void StartTankCalibration(double o2Percent, double co2Percent)
        {
        }

        public virtual void RequestGasTankRecalibration()
        {
        }

        public virtual void RequestTankValues()
        {
        }

        #endregion

        #region Commands

        protected virtual void SendCommand(PeldeTixDeviceCommandType command, ushort value = 0)
        {
            _handler.SendCommand(command, value);
        }

        public void SetState(PeldeTixDeviceState state)
        {
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_STATE, (ushort)state);
        }

        public void SetVenturiSize(VO2VenturiSize size)
        {
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_VENTURI_SIZE, (ushort)size);
        }

        public void SetMaskSize(VO2MaskSize size)
        {
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_MASK_SIZE, (ushort)size);
        }

        public void SetIdleTimeoutMode(VO2IdleTimeoutModes mode)
        {
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_IDLE_TIMEOUT_MODE, (ushort)mode);
        }

        public void SetSyringeBreathCount(int breathCount)
        {
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_SYRINGE_BREATH_COUNT, (ushort)breathCount);
        }

        public void SetReportingMode(VO2ReportingMode mode)
        {
            SendCommand(PeldeTixDeviceCommandType.VM_BLE_SET_VOLUME_CALC_MODE, (ushort)mode);
        }

        #endregion

        #region Towards the handler

        protected PeldeTixDeviceGasCalibInfo GasCalibInfo => _handler.GasCalibInfo;

        protected MeasurementValueBatch CreateMeasurementBatch(TimeSpan elapsedTime = default(TimeSpan))
        {
            return _handler.CreateMeasurementBatch(elapsedTime);
        }

        protected void RaiseMeasurementReceived(MeasurementValueBatch batch)
        {
            _handler.RaiseMeasurementReceived(batch);
        }

        protected void RaiseDeviceErrorReceived(int errorCode)
        {
            _handler.OnDeviceErrorReceived(errorCode);
        }

        protected void OnStateChanged(PeldeTixDeviceState state) => _handler.OnStateChanged(state);

        protected void OnBreathStateChanged(BreathState state) => _handler.OnBreathStateChanged(state);

        protected void OnVenturiSizeChanged(VO2VenturiSize size) => _handler.OnVenturiSizeChanged(size);

        protected void OnMaskSizeChanged(VO2MaskSize size) => _handler.OnMaskSizeChanged(size);

        protected void OnIdleTimeoutModeChanged(VO2IdleTimeoutModes mode) => _handler.OnIdleTimeoutModeChanged(mode);

        protected void OnReportingModeChanged(VO2ReportingMode mode) => _handler.OnReportingModeChanged(mode);

        protected void OnSyringeBreathCountChanged(int breathCount) => _handler.OnSyringeBreathCountChanged(breathCount);

        protected void OnSyringeVolumeChanged(float volume) => _handler.OnSyringeVolumeChanged(volume);

        protected void OnSyringeFlagsChanged(VO2SyringeVenturiFlags flags) => _handler.OnSyringeFlagsChanged(flags);

        protected void OnSyringeProgressChanged(float progress) => _handler.OnSyringeProgressChanged(progress);

        protected void OnGasCalibrationChanged(GasCalibrationMetrics metrics) => _handler.OnGasCalibrationChanged(metrics);

        protected void OnSyringeCalibrationChanged(SyringeCalibrationMetrics metrics) => _handler.OnSyringeCalibrationChanged(metrics);

        protected void OnTankCalibrationChanged(TankCalibrationMetrics metrics) => _handler.OnTankCalibrationChanged(metrics);

        /// <summary>
        /// The device reports the tank pressure in whole PSI.
        /// </summary>
        protected void OnTankPressureChanged(ushort psi) => _handler.OnTankPressureChanged(psi);

        protected void OnTankStateChanged(TankCalibrationState state) => _handler.OnTankStateChanged(state);

        /// <summary>
        /// Tells listeners (the calibration pages) the current ambient gas calibration progress.
        /// </summary>
        protected void NotifyUpdateGasCalibrationState()
        {
            var info = GasCalibInfo;
            ThreadHelper.RunOnMainThread(() => MessageHelper.Send(new VO2GasCalibrationEvent(info), _handler));
        }

        protected void NotifyUpdateFlowCalibrationState()
        {
            var e = new VO2FlowCalibrationEvent(_handler.IsSyringeCalibrated, _handler.SyringeProgress);
            ThreadHelper.RunOnMainThread(() => MessageHelper.Send(e, _handler));
        }

        protected void RecordDeviceDiagnostics(string text)
        {
            Log.Debug($"PeldeTix '{_handler.Device?.DisplayName}' ({_handler.DeviceVersion}): {text}");
        }

        #endregion

        #region Derived values

        /// <summary>
        /// Values go into a batch as float, rounded to two places.
        /// </summary>
        protected static float ValueForRecording(double value)
        {
            return (float)Math.Round(value, 2);
        }

        /// <summary>
        /// Litres breathed per litre of O2 taken up: rf * tv over VO2 in L/min. Skipped while VO2
        /// is 0; e.g. 20 breaths of 1.5 L at 1500 mL/min give 20.
        /// </summary>
        protected static void CalculateEqO2(MeasurementValueBatch batch, double rf, double tv, double vo2)
        {
            if (vo2 > 0)
            {
                batch.Add(MeasurementType.EqO2, ValueForRecording(rf * tv / (vo2 / 1000d)));
            }
        }

        protected static void CalculateEqCO2(MeasurementValueBatch batch, double rf, double tv, double vco2)
        {
            if (vco2 > 0)
            {
                batch.Add(MeasurementType.EqCO2, ValueForRecording(rf * tv / (vco2 / 1000d)));
            }
        }

        /// <summary>
        /// VCO2 over VO2; skipped while VO2 is 0.
        /// </summary>
        protected static void CalculateRER(MeasurementValueBatch batch, double vo2, double vco2)
        {
            if (vo2 > 0)
            {
                batch.Add(MeasurementType.RespiratoryExchangeRatio, ValueForRecording(vco2 / vo2));
            }
        }

        /// <summary>
        /// Energy expenditure in kcal/min by the Weir equation, 3.941 VO2 + 1.106 VCO2 with both in
        /// L/min; e.g. VO2 2000 and VCO2 1800 mL/min give 9.87.
        /// </summary>
        protected static void CalculateCalories(MeasurementValueBatch batch, double vo2, double vco2)
        {
            if (vo2 > 0)
            {
                var kcal = 3.941d * (vo2 / 1000d) + 1.106d * (vco2 / 1000d);
                batch.Add(MeasurementType.OxygenConsumptionCalorie, ValueForRecording(kcal));
            }
        }

        #endregion
    }
}
