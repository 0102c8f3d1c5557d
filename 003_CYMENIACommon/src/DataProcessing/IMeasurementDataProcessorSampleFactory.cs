/*
 * Builds a sample from an identifier and a data point; the unit is nullable and may be left out.
 */
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.DataProcessing {
    public interface IMeasurementDataProcessorSampleFactory {
        IMeasurementSample Create(MeasurementIdentifier id, MeasurementDataPoint data, MeasurementUnit? units);
    }
}
