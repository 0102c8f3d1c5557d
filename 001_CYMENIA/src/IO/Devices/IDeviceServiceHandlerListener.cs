/*
 * Receives device handler output, namely single measurements with elapsed time, batches and
 * errors, each passed with the handler that produced it.
 */
using System;
using Newtonsoft.Json;
using CYMENIA.Common.Data;

namespace CYMENIA.IO.Devices
{
    public interface IDeviceServiceHandlerListener
    {
        void OnMeasurementReceived(IDeviceServiceHandler source, MeasurementValue value, TimeSpan elapsed);
        void OnMeasurementBatchReceived(IDeviceServiceHandler source, MeasurementValueBatch value);

        void OnDeviceErrorReceived(IDeviceServiceHandler source, DeviceError error);
    }
}
