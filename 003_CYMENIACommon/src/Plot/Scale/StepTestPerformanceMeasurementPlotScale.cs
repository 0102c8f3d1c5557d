using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Plot.Scale
{
    /// <summary>
    /// Defines the scale to be used for plotting values of each MeasurementType of a Step Test performance view. 
    /// 
    /// See the base `StepTestMeasurementPlotScale` for the step test scale, this class defines
    /// the scale of each measured value that is different from the one defined in `StepTestMeasurementPlotScale`.
    /// </summary>
    public class StepTestPerformanceMeasurementPlotScale : StepTestMeasurementPlotScale
    {
        /// <summary>
        /// Lookups chain from this class to the step test scale and then to the default scale.
        /// HeartRate set here therefore hides the step test's HeartRate values. The positive label
        /// distance of 5 differs from the negative distances used by the parent classes.
        /// </summary>
        public override ScaleParameters GetScaleParameters(MeasurementType measurementType, MeasurementUnit measurementUnit)
        {
            ScaleParameters scaleValues = new ScaleParameters();

            switch (measurementType)
            {
                case MeasurementType.OxygenConsumptionByWeight:
                    scaleValues.MinimumRange = 20;
                    scaleValues.MajorStep = 10;
                    scaleValues.MinorStep = 5;
                    scaleValues.AxisTickToLabelDistance = 5;
                    break;
                case MeasurementType.HeartRate:
                    scaleValues.MinimumRange = 40;
                    scaleValues.MajorStep = 10;
                    scaleValues.MinorStep = 5;
                    scaleValues.AxisTickToLabelDistance = 5;
                    break;
                default:
                    scaleValues = base.GetScaleParameters(measurementType, measurementUnit);
                    break;
            }

            return scaleValues;
        }
    }
}
