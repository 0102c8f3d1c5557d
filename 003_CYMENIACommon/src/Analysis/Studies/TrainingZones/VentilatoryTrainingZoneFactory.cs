/*
 * Builds training zones from ventilatory thresholds. Create checks the two thresholds and produces
 * four zones: the lower two scale VT1 and the upper two scale VT2. In each zone, heart rate, VO2,
 * VCO2 and intensity are multiplied by one coefficient, and calories come from the scaled gases.
 * CalculateTrainingZone instead derives a single zone from a heart rate through the threshold
 * metrics' converter. Heart rate, intensity and calories are rounded with TrainingZonesFactory's
 * helpers on each path.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common;
using CYMENIA.Common.Analysis.Studies.Calories;
using CYMENIA.Common.Analysis.Studies.VentilatoryThreshold;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TrainingZones;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Analysis.Studies.TrainingZones
{
    public static class VentilatoryTrainingZoneFactory
    {
        /// <summary>
        /// VO2 and VCO2 always come from the converter and are not rounded; intensity and calories
        /// use the converter only when no value is passed in.
        /// </summary>
        public static TrainingZone CalculateTrainingZone(VentilatoryThresholdMetrics thresholdMetrics, int zoneDivider, double heartRate, double? intensity = null, double? calories = null)
        {
            var type = TypeFromDividerIndex(zoneDivider);
            var zoneHeartRate = heartRate;
            var zoneVO2 = (thresholdMetrics.Converter.HrToVO2(heartRate));
            var zoneVCO2 = (thresholdMetrics.Converter.HrToVCO2(heartRate));
            var zoneIntensity = (intensity ?? thresholdMetrics.Converter.HrToIntensity(heartRate));
            var zoneCalories = (calories ?? thresholdMetrics.Converter.HrToCalories(heartRate));
            var zoneUnit = thresholdMetrics.IntensityUnit;

            zoneHeartRate = TrainingZonesFactory.ResolveAndRoundPoint(zoneHeartRate);
            zoneIntensity = TrainingZonesFactory.ResolveAndRoundPoint(zoneIntensity,
                TrainingZonesFactory.GetIntensityResolution(zoneUnit),
                TrainingZonesFactory.GetIntensityDecimals(zoneUnit));
            zoneCalories = TrainingZonesFactory.ResolveAndRoundPoint(zoneCalories, 10);
            return new TrainingZone(type, zoneHeartRate, zoneVO2, zoneCalories, zoneIntensity, thresholdMetrics.IntensityUnit, zoneVCO2);
        }

        /// <summary>
        /// Looks up thresholds at two moments through the converter; the result is null whenever
        /// Create rejects them.
        /// </summary>
        public static TrainingZoneContainer CalculateZonesFromVTTimeStamp(TimeSpan vt1Time, TimeSpan vt2Time, VentilatoryThresholdMetrics thresholdMetrics, bool userEdited = false)
        {
            var vt1 = thresholdMetrics.Converter.ThresoldAtTime(vt1Time);
            var vt2 = thresholdMetrics.Converter.ThresoldAtTime(vt2Time);
            return Create(vt1, vt2, thresholdMetrics.IntensityUnit, userEdited);
        }

        public static TrainingZoneContainer CalculateZonesFromVTHeartRate(double vt1bpm, double vt2bpm, VentilatoryThresholdMetrics thresholdMetrics, bool userEdited = false)
        {
            var vt1 = thresholdMetrics.Converter.ThresoldAtHeartRate(vt1bpm);
            var vt2 = thresholdMetrics.Converter.ThresoldAtHeartRate(vt2bpm);
            return Create(vt1, vt2, thresholdMetrics.IntensityUnit, userEdited);
        }

        public static TrainingZoneContainer Create(Threshold vt1, Threshold vt2, MeasurementUnit intensityUnit, bool userEdited = false)
        {
            // Returns null rather than an empty container when VT2's heart rate is below VT1's or
            // either heart rate is zero; equal heart rates pass.
            if (vt2.HeartRateValue < vt1.HeartRateValue) return null;
            if (vt1.IsHeartRateZero || vt2.IsHeartRateZero) return null;

            return new TrainingZoneContainer(TrainingZoneCalculationType.VentilatoryThreshold, ComputeTrainingZones(vt1, vt2, intensityUnit), vt1, vt2, userEdited);
        }
        private static List<TrainingZone> ComputeTrainingZones(Threshold vt1, Threshold vt2, MeasurementUnit intensityUnit)
        {
            // Zones 1 and 2 scale VT1, and zones 3 and 4 scale VT2.
            var zone1Coefficient = 0.9; //Very light
            var zone2Coefficient = 1.1; //Light[Moderate]
            var zone3Coefficient = 0.95; //Moderate[High]
            var zone4Coefficient = 1.05; //High

            //if VT1 * 1.1 + 5bpm >= VT2 * 0.95 then Zone2 is calculated with 1.05
            if (vt1.HeartRateValue * zone2Coefficient + 5 >= vt2.HeartRateValue * zone3Coefficient)
            {
                // Example: VT1 140 with VT2 160 gives 159 ≥ 152, so zone 2 uses 1.05 and gets 147
                // bpm. VT1 120 with VT2 160 gives 137 < 152, so it keeps 1.1 and gets 132 bpm.
                zone2Coefficient = 1.05;
            }

            return new List<TrainingZone>()
            {
                CreateZone(1, vt1, zone1Coefficient, intensityUnit),
                CreateZone(2, vt1, zone2Coefficient, intensityUnit),
                CreateZone(3, vt2, zone3Coefficient, intensityUnit),
                CreateZone(4, vt2, zone4Coefficient, intensityUnit)
            };
        }

        private static TrainingZone CreateZone(int zoneDivider, Threshold vt, double coef, MeasurementUnit intensityUnit)
        {
            // Math.Round rounds midpoints to even here, so 178.5 becomes 178. ResolveAndRoundPoint
            // at resolution 1 then leaves the whole number unchanged.
            var zoneHeartRate = Math.Round(vt.HeartRateValue * coef);
            var zoneVO2 = (vt.VO2Value * coef);
            var zoneVCO2 = (vt.VCO2Value * coef);
            var zoneIntensity = (vt.IntensityValue * coef);
            // Calories use both the scaled VO2 and the scaled VCO2, whereas the
            // linear-relationship factory passes zero VCO2.
            var zoneCalories = (CaloriesConverter.Vo2ToCalories(zoneVO2, zoneVCO2));
            var zoneType = TypeFromDividerIndex(zoneDivider);

            zoneHeartRate = TrainingZonesFactory.ResolveAndRoundPoint(zoneHeartRate);
            zoneIntensity = TrainingZonesFactory.ResolveAndRoundPoint(zoneIntensity,
                TrainingZonesFactory.GetIntensityResolution(intensityUnit),
                TrainingZonesFactory.GetIntensityDecimals(intensityUnit));
            zoneCalories = TrainingZonesFactory.ResolveAndRoundPoint(zoneCalories, 10);

            return new TrainingZone(zoneType, zoneHeartRate, zoneVO2, zoneCalories, zoneIntensity, intensityUnit, zoneVCO2);
        }

        /// <summary>
        /// Dividers 1 to 4 map to VeryLight through Vigorous, and any other value gives Light;
        /// Maximal is never produced here.
        /// </summary>
        private static TrainingZoneTypes TypeFromDividerIndex(int zoneDivider)
        {
            TrainingZoneTypes type = TrainingZoneTypes.Light;
            switch (zoneDivider)
            {
                case 1:
                    type = TrainingZoneTypes.VeryLight;
                    break;
                case 2:
                    type = TrainingZoneTypes.Light;
                    break;
                case 3:
                    type = TrainingZoneTypes.Moderate;
                    break;
                case 4:
                    type = TrainingZoneTypes.Vigorous;
                    break;
            }
            return type;
        }
    }
}
