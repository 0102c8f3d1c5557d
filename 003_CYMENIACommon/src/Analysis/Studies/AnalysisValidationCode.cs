/*
 * Enumerates codes for analysis validation checks on VT1 and VT2 values and times, training zone
 * ranges and order, and step test step count.
 */
using Newtonsoft.Json;

namespace CYMENIA.Common.Analysis.Studies
{
    public enum AnalysisValidationCode
    {
        VT1Zero,
        VT2Zero,
        VT2LessThanVT1,
        VT2DeltaVT1,
        VT2TimeLessThenVT1Time,
        TrainingZoneHeartRateOutOfRange,
        TrainingZonePowerIntensityOutOfRange,
        TrainingZoneSpeedIntensityOutOfRange,
        TrainingZoneHeartRateIncreasingSequentially,
        StepTestRecommendedStepCount,
    }
}
