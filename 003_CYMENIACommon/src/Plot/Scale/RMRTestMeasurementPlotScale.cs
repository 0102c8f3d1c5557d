/*
 * Adjusts plot scales for an RMR test: a handful of measurement types get smaller ranges and finer
 * steps, and every other type falls through to DefaultMeasurementPlotScale. Only
 * GetScaleParameters is overridden, so the inherited GetYAxisRange and offsets still apply. The
 * range, however, now snaps to these smaller major steps.
 */
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Plot.Scale
{
    /// <summary>
    /// Defines the scale to be used for plotting values of each MeasurementType of a RMR Test. 
    /// 
    /// See the base `DefaultMeasurementPlotScale` for the default scale, this class defines
    /// the scale of each measured value that is different from the default defined in `DefaultMeasurementPlotScale`.
    /// </summary>
    public class RMRTestMeasurementPlotScale : DefaultMeasurementPlotScale
    {
        /// <summary>
        /// Heart-rate data from 62 to 178, with the inherited offset of 5, snaps to MajorStep 5
        /// here. (62 − 5) / 5 = 11.4 floors to 11, giving 55, and (178 + 5) / 5 = 36.6 rounds up to
        /// 37, giving 37.05 × 5 = 185.25. The default scale would give 40 to 202.
        /// </summary>
        public override ScaleParameters GetScaleParameters(MeasurementType measurementType, MeasurementUnit measurementUnit)
        {
            ScaleParameters scaleValues = new ScaleParameters();

            // Each case builds its settings from scratch instead of adjusting the base result. A
            // property a case leaves unset keeps the constructor's value, even if the base class
            // would set it for that type.
            switch (measurementType)
            {
                case MeasurementType.HeartRate:
                    scaleValues.MinimumRange = 20;
                    scaleValues.MajorStep = 5;
                    scaleValues.MinorStep = 2.5;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.OxygenConsumption:
                    scaleValues.MinimumRange = 500;
                    scaleValues.MajorStep = 200;
                    scaleValues.MinorStep = 50;
                    scaleValues.AxisTickToLabelDistance = -40;
                    break;
                case MeasurementType.OxygenConsumptionByWeight:
                    scaleValues.MinimumRange = 10;
                    scaleValues.MajorStep = 2;
                    scaleValues.MinorStep = 0.5;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.RespiratoryFrequency:
                    scaleValues.MinimumRange = 10;
                    scaleValues.MajorStep = 5;
                    scaleValues.MinorStep = 2.5;
                    break;
                case MeasurementType.VentilationVO2:
                case MeasurementType.EqO2:
                case MeasurementType.EqCO2:
                    scaleValues.MinimumRange = 20;
                    scaleValues.MajorStep = 10;
                    scaleValues.MinorStep = 5;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;
                case MeasurementType.TidalVolume:
                    scaleValues.MinimumRange = 1.5;
                    scaleValues.AbsoluteMaximum = 10;
                    scaleValues.MajorStep = 0.5;
                    scaleValues.MinorStep = 0.25;
                    break;
                case MeasurementType.Ventilation:
                    scaleValues.MinimumRange = 10;
                    scaleValues.MajorStep = 5;
                    scaleValues.MinorStep = 2.5;
                    scaleValues.AxisTickToLabelDistance = -30;
                    break;

                case MeasurementType.CarbohydrateOxidationEnergy:
                case MeasurementType.FatOxidationEnergy:
                    scaleValues.MinimumRange = 5;
                    scaleValues.Minimum = 0;
                    scaleValues.MajorStep = 2;
                    scaleValues.MinorStep = 0.5;
                    // -10 here, where the base class uses -30 for these two energy types.
                    scaleValues.AxisTickToLabelDistance = -10;
                    break;

                // The base result replaces the fresh object built above, so for these types the
                // output is exactly what DefaultMeasurementPlotScale returns.
                default:
                    scaleValues = base.GetScaleParameters(measurementType, measurementUnit);
                    break;
            }

            return scaleValues;
        }
    }
}
