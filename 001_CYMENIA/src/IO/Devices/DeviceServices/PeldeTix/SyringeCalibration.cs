/*
 * Checks a syringe calibration. Tolerances are chosen by goal volume, which must be 1 or 3, and by
 * venturi size; any other combination gives Warning. Max and Min must each lie within the volume
 * tolerance of the goal, and the standard deviation in millilitres must not exceed its limit. Any
 * failed check returns Warning. Mean and BreathCount are not consulted.
 */
using System;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    using Data = CYMENIA.Common.Data;
    using Util = CYMENIA.Common.Util;

    public static class SyringeCalibration
    {
        public enum ValidationResult
        {
            Good,
            Warning
        }

        public static ValidationResult Validate(SyringeCalibrationMetrics metrics)
        {
            float maxVolumeDelta = 0;
            float stdDevDelta = 0;

            // FloatEquals is used here, so a goal read as a float such as 2.9999998 can still
            // match 3.
            if (Util.MathUtil.FloatEquals(metrics.GoalVolume, 3))
            {
                switch (metrics.VenturiSize)
                {
                    case Data.VO2VenturiSize.Large:
                        maxVolumeDelta = 0.1f;
                        stdDevDelta = 30f;
                        break;
                    case Data.VO2VenturiSize.Medium:
                        maxVolumeDelta = 0.15f;
                        stdDevDelta = 40f;
                        break;
                    case Data.VO2VenturiSize.Small:
                        maxVolumeDelta = 0.125f;
                        stdDevDelta = 50f;
                        break;
                    default:
                        return ValidationResult.Warning;
                }
            }
            else if (Util.MathUtil.FloatEquals(metrics.GoalVolume, 1))
            {
                // For a 1-unit goal, the Large and Medium limits match those for 3; only Small
                // differs, with 0.12 and 20 mL.
                switch (metrics.VenturiSize)
                {
                    case Data.VO2VenturiSize.Large:
                        maxVolumeDelta = 0.1f;
                        stdDevDelta = 30f;
                        break;
                    case Data.VO2VenturiSize.Medium:
                        maxVolumeDelta = 0.15f;
                        stdDevDelta = 40f;
                        break;
                    case Data.VO2VenturiSize.Small:
                        maxVolumeDelta = 0.12f;
                        stdDevDelta = 20f;
                        break;
                    default:
                        return ValidationResult.Warning;
                }
            }
            else
            {
                return ValidationResult.Warning;
            }
            // The comparisons are strict, so a delta equal to the limit passes. For example, with
            // goal 3 and Large, Max 3.08 passes but Max 3.12 fails (0.12 > 0.1); a StdDev of 0.02
            // (20 mL) stays under 30.
            if(Math.Abs(metrics.GoalVolume - metrics.Max) > maxVolumeDelta)
            {
                return ValidationResult.Warning;
            }
            if(Math.Abs(metrics.GoalVolume - metrics.Min) > maxVolumeDelta)
            {
                return ValidationResult.Warning;
            }
            if(metrics.StdDevInMilliliters > stdDevDelta)
            {
                return ValidationResult.Warning;
            }
            return ValidationResult.Good;
        }
    }
}
