/*
 * Checks VT1 and VT2 in a training zone container and returns the matching validation codes as a
 * sorted set; a null container gives an empty result.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Data.TrainingZones;

namespace CYMENIA.Common.Analysis.Studies.VentilatoryThreshold
{
    public static class VentilatoryThresholdValidator
    {
        public static IEnumerable<AnalysisValidationCode> Validate(TrainingZoneContainer container)
        {
            var codes = new List<AnalysisValidationCode>();
            if (container != null)
            {
                if (container.VT1.IsHeartRateZero)
                {
                    codes.Add(AnalysisValidationCode.VT1Zero);
                }

                if (container.VT2.IsHeartRateZero)
                {
                    codes.Add(AnalysisValidationCode.VT2Zero);
                }

                // The order and gap checks only run when both heart rates are nonzero.
                if (!container.VT1.IsHeartRateZero)
                {
                    if (!container.VT2.IsHeartRateZero)
                    {
                        if (container.VT2.HeartRateValue <= container.VT1.HeartRateValue)
                        {
                            codes.Add(AnalysisValidationCode.VT2LessThanVT1);
                        }

                        // Flags heart rates less than 10 bpm apart: 150 and 158 differ by 8 and
                        // are flagged, and VT2 at 155 below VT1 at 160 raises both this code and
                        // VT2LessThanVT1.
                        if (Math.Abs(container.VT2.HeartRateValue - container.VT1.HeartRateValue) < 10)
                        {
                            codes.Add(AnalysisValidationCode.VT2DeltaVT1);
                        }

                        if (container.VT2.Time <= container.VT1.Time)
                        {
                            codes.Add(AnalysisValidationCode.VT2TimeLessThenVT1Time);
                        }
                    }
                }
            }

            // The SortedSet orders codes by enum value and drops repeats.
            return new SortedSet<AnalysisValidationCode>(codes);
        }
    }
}
