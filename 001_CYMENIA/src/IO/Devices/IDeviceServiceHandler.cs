/*
 * One service of a device, which points back to its IDevice through Device. Through its events it
 * reports single measurements with elapsed time, measurement batches and device errors. It can be
 * enabled, started and stopped, it takes settings updates, and it can be asked to discover
 * characteristics.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Data;

namespace CYMENIA.IO.Devices
{
    public interface IDeviceServiceHandler : IDisposable
    {
        event MeasurementReceivedEventHandler MeasurementReceived;

        event EventHandler<MeasurementValueBatch> MeasurementBatchReceived;

        event EventHandler<DeviceError> DeviceErrorReceived;


        string Name { get; }

        IDevice Device { get; }

        MeasurementChannel MeasurementChannel { get; set; }

        bool SupportsMultipleMeasurementChannels { get; }

        MeasurementType[] MeasurementTypes { get; }

        bool Enabled { get; set; }

        bool IsDisposed { get; }

        Task<bool> StartRecordingAsync();

        Task<bool> StopRecordingAsync();

        bool OnSettingsUpdated(IDeviceSetting value);

        void DiscoverCharacteristics();
    }
}
