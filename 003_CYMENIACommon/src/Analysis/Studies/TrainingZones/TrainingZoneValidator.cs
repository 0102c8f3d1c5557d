/*
 * Checks a training-zone container for plausible values and returns the distinct problem codes it
 * finds. Each zone's heart rate and intensity are range-checked, then the zone order is checked,
 * and the codes come back in a sorted set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TrainingZones;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Analysis.Studies.TrainingZones
{
    public static class TrainingZoneValidator
    {
        public static IEnumerable<AnalysisValidationCode> Validate(TrainingZoneContainer container)
        {
            var result = new List<AnalysisValidationCode>();
            foreach (var zone in container.Zones)
            {
                result.AddRange(Validate(zone));
            }

            // Compares the zones with a copy stably sorted by heart rate. Equal heart rates pass,
            // but any drop from one zone to the next adds a code.
            if (!container.Zones.SequenceEqual(container.Zones.OrderBy(x => x.HeartRate).ToList()))
            {
                result.Add(AnalysisValidationCode.TrainingZoneHeartRateIncreasingSequentially);
            }

            // The sorted set removes repeats, so three out-of-range zones still report that code
            // only once.
            return new SortedSet<AnalysisValidationCode>(result);
        }

        private static List<AnalysisValidationCode> Validate(TrainingZone zone)
        {
            var result = new List<AnalysisValidationCode>();
            // The bounds 40 and 220 themselves count as valid.
            if (zone.HeartRate < 40 || zone.HeartRate > 220)
            {
                result.Add(AnalysisValidationCode.TrainingZoneHeartRateOutOfRange);
            }

            switch (zone.IntensityUnit)
            {
                // Speed units must fall within 0–100, and every other unit is checked as power
                // within 0–1000. For example, 120 km/h fails, while 120 in any other unit passes.
                case MeasurementUnit.KilometersPerHour:
                case MeasurementUnit.MilesPerHour:
                    {
                        if (zone.Intensity < 0 || zone.Intensity > 100)
                        {
                            result.Add(AnalysisValidationCode.TrainingZoneSpeedIntensityOutOfRange);
                        }
                        break;
                    }
                default:
                    {
                        if (zone.Intensity < 0 || zone.Intensity > 1000)
                        {
                            result.Add(AnalysisValidationCode.TrainingZonePowerIntensityOutOfRange);
                        }
                        break;
                    }
            }
            return result;
        }
    }
}
