using System;
using System.Linq;
using CYMENIA.Common.Data;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    /// <summary>
    /// Contract for a PeldeTix device handler. Each property has a matching change event, so
    /// consumers read the property and listen for the change instead of polling. The calibration
    /// metrics are nullable and stay null until a calibration of that kind has produced results.
    /// Begin and Request methods only send commands. Results come back through the events and
    /// properties, not as return values. Check the Supports methods before calling the matching
    /// calibration command, because not every device version offers each kind. The EnsureNotStuck
    /// methods exist so callers can recover when the device still reports a calibration state after
    /// that calibration should have ended.
    /// </summary>
    public interface IPeldeTixHandler : IDeviceServiceHandler
    {
        #region Events
        /// <summary>
        /// Occurs when the device changes states (Testing, Ready, Calibrating.)
        /// </summary>
        event EventHandler<EventArgs.PeldeTixDeviceStateEventArgs> StateChanged;

        /// <summary>
        /// Occurs when the device's sub-state changes.
        /// </summary>
        event EventHandler<EventArgs.PeldeTixDeviceSubStateEventArgs> SubStateChanged;

        /// <summary>
        /// Occurs when the device changes breath state.
        /// </summary>
        event EventHandler<EventArgs.PeldeTixDeviceBreathStateEventArgs> BreathStateChanged;

        /// <summary>
        /// Occurs when the device venturi size changes.
        /// </summary>
        event EventHandler<EventArgs.PeldeTixDeviceVenturiSizeEventArgs> VenturiSizeChanged;

        /// <summary>
        /// Occurs when the device mask size changes.
        /// </summary>
        event EventHandler<EventArgs.PeldeTixDeviceMaskSizeEventArgs> MaskSizeChanged;

        /// <summary>
        /// Occurs when the IdleTimeoutMode changes.
        /// </summary>
        event EventHandler<EventArgs.PeldeTixDeviceIdleTimeoutModeEventArgs> IdleTimeoutModeChanged;

        /// <summary>
        /// Occurs when the syringe breath count changes.
        /// </summary>
        event EventHandler<EventArgs.PeldeTixDeviceSyringeEventArgs> SyringeBreathCountChanged;

        /// <summary>
        /// Occurs when the syringe goal volume changes.
        /// </summary>
        event EventHandler<EventArgs.PeldeTixDeviceSyringeEventArgs> SyringeGoalVolumeChanged;

        /// <summary>
        /// Occurs when the syringe goal progress changes.
        /// </summary>
        event EventHandler<EventArgs.PeldeTixDeviceSyringeEventArgs> SyringeProgressChanged;

        /// <summary>
        /// Occurs when a syringe-venturi flag changes.
        /// </summary>
        event EventHandler<EventArgs.PeldeTixDeviceSyringeEventArgs> SyringeFlagsChanged;

        /// <summary>
        /// Occurs when the PeldeTix device receives an error preamble packet.
        /// </summary>
        event EventHandler<EventArgs.PeldeTixDeviceErrorEventArgs> ReceivedVO2DeviceError;

        /// <summary>
        /// Occurs when reporting mode changes on the device.
        /// </summary>
        event EventHandler<EventArgs.PeldeTixDeviceEventArgs> ReportingModeChanged;

        /// <summary>
        /// Occurs when a new tank value is received and bound.
        /// </summary>
        event EventHandler<EventArgs.PeldeTixDeviceEventArgs> TankValuesChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the device version.
        /// </summary>
        PeldeTixDeviceVersion DeviceVersion { get; }
        /// <summary>
        /// Gets the current venturi size.
        /// </summary>
        VO2VenturiSize VenturiSize { get; }
        /// <summary>
        /// Gets the current mask size.
        /// </summary>
        VO2MaskSize MaskSize { get; }
        /// <summary>
        /// Gets the current reporting mode on the device.
        /// </summary>
        VO2ReportingMode ReportingMode { get; }
        /// <summary>
        /// Gets whether the haldane transform is applied during a test.
        /// </summary>
        bool HaldaneTransformApplied { get; }
        /// <summary>
        /// Gets the goal volume of the current syringe calibration.
        /// </summary>
        float SyringeGoalVolume { get; }
        /// <summary>
        /// Gets the goal breath count of the current syringe calibration.
        /// </summary>
        int SyringeBreathCount { get; }
        /// <summary>
        /// Gets the idle timeout mode.
        /// </summary>
        VO2IdleTimeoutModes IdleTimeoutMode { get; }
        /// <summary>
        /// Gets the current state of the device.
        /// </summary>
        PeldeTixDeviceState State { get; }
        /// <summary>
        /// Gets the sub state of the device.
        /// </summary>
        PeldeTixDeviceSubState SubState { get; }
        /// <summary>
        /// Gets the current breath state of the device.
        /// </summary>
        BreathState BreathState { get; }
        /// <summary>
        /// Gets the current set of syringe - venturi flags
        /// </summary>
        VO2SyringeVenturiFlags SyringeFlags { get; }
        /// <summary>
        /// Gets the current syringe goal progress.
        /// </summary>
        float SyringeProgress { get; }
        /// <summary>
        /// Gets syringe calibration metrics, if any, from the last syringe
        /// calibration performed.
        /// </summary>
        SyringeCalibrationMetrics? SyringeCalibrationMetrics { get; }
        /// <summary>
        /// Gets the gas calibration metrics, if any, from the last ambient gas
        /// calibration performed.
        /// </summary>
        GasCalibrationMetrics? GasCalibrationMetrics { get; }
        /// <summary>
        /// Gets the tank calibration metrics if any, from the last tank
        /// calibration performed.
        /// </summary>
        TankCalibrationMetrics? TankCalibrationMetrics { get; }
        /// <summary>
        /// Gets the tank pressure, in PSI.
        /// </summary>
        double TankPressure { get; }
        /// <summary>
        /// Gets the tank O2 percentage.
        /// </summary>
        double TankO2Percentage { get; }
        /// <summary>
        /// Gets the tank CO2 percentage.
        /// </summary>
        double TankCO2Percentage { get; }
        /// <summary>
        /// Gets the current tank state of the device.
        /// </summary>
        TankCalibrationState TankState { get; }
        #endregion

        #region Information methods
        /// <summary>
        /// Whether we are calibrating ambient gases at the moment.
        /// </summary>
        bool IsCalibratingAmbientGas { get; }
        /// <summary>
        /// Whether the ambient gases are calibrated.
        /// </summary>
        bool IsAmbientGasCalibrated { get; }
        /// <summary>
        /// Whether we are calibrating the syringe at the moment.
        /// </summary>
        bool IsCalibratingSyringe { get; }
        /// <summary>
        /// Whether the syringe is calibrated.
        /// </summary>
        bool IsSyringeCalibrated { get; }
        /// <summary>
        /// Whether we are calibrating the tank at the moment.
        /// </summary>
        bool IsCalibratingTank { get; }
        /// <summary>
        /// Whether the tank is calibrated.
        /// </summary>
        bool IsTankCalibrated { get; }
        #endregion

        #region Control transfer methods
        /// <summary>
        /// Begins a 10 breath 1L syringe calibration on the device from an idle state.
        /// </summary>
        void BeginOneLitreSyringeCalibration();

        /// <summary>
        /// Begins a 10 breath 3L syringe calibration on the device from an 
        /// idle state.
        /// </summary>
        void BeginThreeLitreSyringeCalibration();

        /// <summary>
        /// Begins a gas tank calibration on the device from an idle state.
        /// </summary>
        void BeginTankCalibration(double o2Percent, double co2Percent);

        /// <summary>
        /// Sends a request to the device for updated tank values.
        /// </summary>
        void RequestTankValues();

        /// <summary>
        /// Sends a request to the device to ambient gas recalibrate.
        /// </summary>
        void RequestAmbientGasRecalibration();

        /// <summary>
        /// Sends a request to the device to flow recalibrate
        /// </summary>
        void RequestFlowRecalibration();

        /// <summary>
        /// Sends a request for the device to reboot into DFU mode.
        /// </summary>
        void SendDFUModeCommand();
        #endregion

        #region Utility methods
        /// <summary>
        /// Returns whether this device supports flow calibration.
        /// </summary>
        bool SupportsFlowCalibration();

        /// <summary>
        /// Returns whether this device supports ambient gas calibration.
        /// </summary>
        bool SupportsAmbientGasCalibration();

        /// <summary>
        /// Returns whether this device supports memfault reporting.
        /// </summary>
        bool SupportsMemfaultReporting();

        /// <summary>
        /// Returns whether this device supports gas tank calibration.
        /// </summary>
        bool SupportsGasTankCalibration();

        /// <summary>
        /// Returns whether this device supports automatic ambient gas calibration.
        /// </summary>
        bool SupportsAutomaticAmbientGasCalibration();

        /// <summary>
        /// Gets a friendly string describing the current state of an ambient gas
        /// calibration.
        /// </summary>
        string GetAmbientGasCalibrationProgressString();

        /// <summary>
        /// Gets a friendly string describing the current state of a flow
        /// calibration.
        /// </summary>
        string GetFlowCalibrationProgressString();

        /// <summary>
        /// Ensures this device is not in a state where it is still performing
        /// a syringe calibration.
        /// </summary>
        void EnsureNotStuckInSyringeCalibrationState();

        /// <summary>
        /// Ensures this device is not in a state where it is still performing
        /// a tank calibration.
        /// </summary>
        void EnsureNotStuckInTankCalibrationState();

        #endregion
    }

}
