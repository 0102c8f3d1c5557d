/*
 * Common contract for a measuring device. A device owns service handlers, each covering some
 * measurement types, and finds them by handler type or by measurement type. It connects and
 * disconnects with a flag saying whether the user asked, starts and stops recording, and discovers
 * services. It is interrogated within a time limit, with progress shown through
 * InterrogationState, and the Notify methods let handlers and other code report changes to it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Data;

namespace CYMENIA.IO.Devices
{
    public interface IDevice : IDisposable
    {
        event EventHandler<EventArgs> ConnectedStateChanged;

        event EventHandler<EventArgs> ServicesChanged;

        event EventHandler<DeviceInterrogationStateChangedEventArgs> InterrogationStateChanged;

        /// <summary>
        /// A named device value (see DeviceValueExtensions) changed.
        /// </summary>
        event EventHandler<DeviceValueChangedEventArgs> DeviceValueChanged;

        /// <summary>
        /// Device UUID used when communicating to user on screen or in audible prompts
        /// </summary>
        Guid UUID { get; }

        /// <summary>
        /// Device Identifier used when storing or retrieving saved device information
        /// </summary>
        Guid Identifier { get; }

        string UniqueIdentifierHash { get; }

        /// <summary>
        /// Returns the device name, without truncation
        /// </summary>
        string DisplayName { get; }

        DeviceInformation Information { get; }

        DeviceBatteryInformation BatteryInformation { get; }

        bool IsValid { get; }

        bool IsConnected { get; }

        bool IsDisconnected { get; }

        bool IsDisconnecting { get; }

        bool IsConnecting { get; }

        bool IsPreferredDevice { get; }

        IEnumerable<IDeviceServiceHandler> ServiceHandlers { get; }

        IEnumerable<MeasurementIdentifier> MeasurementTypes { get; }

        DeviceInterrogationState InterrogationState { get; }

        bool HasServiceHandler<T>() where T : IDeviceServiceHandler;

        T GetServiceHandler<T>() where T : class, IDeviceServiceHandler;

        bool HasMeasurementType(MeasurementType type);

        /// <summary>
        /// Lookup by MeasurementType, matching HasMeasurementType, while GetMostRecentData is keyed
        /// by MeasurementIdentifier instead.
        /// </summary>
        IDeviceServiceHandler GetServiceHandlerForMeasurement(MeasurementType type);

        /// <summary>
        /// An IList, so callers can change it; DeviceErrorDisplayOptionsHelper decides from each
        /// error's level how it is shown.
        /// </summary>
        IList<DeviceError> DeviceErrors { get; }

        void Connect(bool userAction);

        void Disconnect(bool userAction);

        Task<bool> StartRecordingAsync();

        Task<bool> StopRecordingAsync();

        Task<bool> DicoverServicesAsync();

        /// <summary>
        /// Returns void, so results come through onSuccess, which receives an IDevice, and through
        /// InterrogationState.
        /// </summary>
        void Interrogate(TimeSpan maximumInterrogationTime, Action<IDevice> onSuccess);

        MeasurementValue GetMostRecentData(MeasurementIdentifier type);

        DateTime LastMeasurmentTime { get; }

        Task LoadSettingsAsync();

        /// <summary>
        /// The new() constraint means every settings type has a parameterless constructor the
        /// implementation can call.
        /// </summary>
        T GetSettings<T>() where T : class, IDeviceSetting, new();

        /// <summary>
        /// Takes any IDeviceSetting; each handler's OnSettingsUpdated takes the same type and
        /// returns a bool.
        /// </summary>
        void SetSettings(IDeviceSetting value);

        void NotifyServiceUpdated(IDeviceServiceHandler sender);

        void NotifyDeviceInformationUpdated();

        void NotifyDeviceValueChanged(string name, object newValue);

        bool IsDisposed { get; }

        IEnumerable<MeasurementIdentifier> GetEnabledMeasurementTypes();
    }
}
