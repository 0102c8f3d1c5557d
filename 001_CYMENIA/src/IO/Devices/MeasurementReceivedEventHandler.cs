/*
 * Measurement callback: the sender, the MeasurementValue and a TimeSpan elapsed.
 */
using System;
using CYMENIA.Common.Data;

namespace CYMENIA.IO.Devices
{
    public delegate void MeasurementReceivedEventHandler(object sender, MeasurementValue value, TimeSpan elapsed);
}
