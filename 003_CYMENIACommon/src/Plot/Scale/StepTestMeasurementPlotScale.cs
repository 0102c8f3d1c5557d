using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Plot.Scale
{
    /// <summary>
    /// Defines the scale to be used for plotting values of each MeasurementType of a Step Test. 
    /// 
    /// See the base `DefaultMeasurementPlotScale` for the default scale, this class defines
    /// the scale of each measured value that is different from the default defined in `DefaultMeasurementPlotScale`.
    /// </summary>
    public class StepTestMeasurementPlotScale : DefaultMeasurementPlotScale
    {
        /// <summary>
        /// Overrides only TidalVolume and HeartRate, and every other type falls through to the
        /// default scale. A matched type's values fully replace the base values rather than being
        /// merged with them.
        /// </summary>
        public override ScaleParameters GetScaleParameters(MeasurementType measurementType, MeasurementUnit measurementUnit)
        {
            ScaleParameters scaleValues = new ScaleParameters();

            switch (measurementType)
            {
                case MeasurementType.TidalVolume:
                    scaleValues.MinimumRange = 1.5;
                    scaleValues.AbsoluteMaximum = 10;
                    scaleValues.MajorStep = 0.5;
                    scaleValues.MinorStep = 0.25;
                    break;
                case MeasurementType.HeartRate:
                    scaleValues.MinimumRange = 50;
                    scaleValues.MajorStep = 20;
                    scaleValues.MinorStep = 5;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                default:
                    scaleValues = base.GetScaleParameters(measurementType, measurementUnit);
                    break;
            }

            return scaleValues;
        }
    }
}
