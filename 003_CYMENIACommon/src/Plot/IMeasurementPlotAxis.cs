/*
 * The value range of a measurement plot axis, plus its start and end positions.
 */
using System;

namespace CYMENIA.Common.Plot {
    public interface IMeasurementPlotAxis {
        Double Minimum { get; }
        Double Maximum { get; }
        Double StartPosition { get; }
        Double EndPosition { get; }
    }
}
