/*
 * Describes how measurements, their timed data points and protocol-tagged data points are created,
 * so callers build these objects without knowing the concrete types.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Data
{
    public interface IMeasurementFactory
    {
        /// <summary>
        /// Points and deviceIdentifiers are optional and default to null.
        /// </summary>
        IMeasurementData Create(MeasurementIdentifier id, MeasurementUnit units, IEnumerable<MeasurementDataPoint> points = null, IEnumerable<string> deviceIdentifiers = null);
        MeasurementDataPoint CreateDataPoint(TimeSpan time, float value, bool isReal);
        /// <summary>
        /// Each point carries its protocol phase and step position along with its time, value and
        /// incline.
        /// </summary>
        IProtocolDataPoint CreateProtocolDataPoint(string phaseId, ProtocolPhaseType phaseType, ProtocolStepType stepType,
                                                   TimeSpan expectedDuration, int stepNumber, TimeSpan time, float value, float inclineValue);
    }
}
