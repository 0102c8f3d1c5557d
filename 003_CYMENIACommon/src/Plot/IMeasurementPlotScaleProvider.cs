/*
 * Supplies y-axis scaling for a measurement type and unit: either a range fitted to the data
 * minimum and maximum, which may be null, or a set of scale parameters.
 */
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Plot {
    /// <summary>
    /// Every field is nullable, so a provider can set only the parameters it needs and leave the
    /// rest unset.
    /// </summary>
    public struct ScaleParameters {
        public double? MinimumRange;
        public double? MaximumRange;
        public double? AbsoluteMaximum;
        public double? MajorStep;
        public double? MinorStep;
        public double? AxisTickToLabelDistance;
        public double? Minimum;
    }

    public interface IMeasurementPlotScaleProvider {
        RangeValue<double>? GetYAxisRange(MeasurementType measurementType, MeasurementUnit measurementUnit, double minimumDataValue, double maximumDataValue);
        ScaleParameters GetScaleParameters(MeasurementType measurementType, MeasurementUnit measurementUnit);
    }
}
