/*
 * Chooses which training zones and ventilatory thresholds a session shows. Zones come from
 * user-edited zones on the session; otherwise from zones computed by the threshold metrics;
 * otherwise from defaults built by the step-test metrics; failing all of these, from an empty
 * container. The thresholds follow the chosen source and are then written into the chosen zones.
 * Two static helpers rebuild zones from threshold times or heart rates.
 */
using System;
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Analysis.Studies.VentilatoryThreshold;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TrainingZones;
using MaxMetrics = CYMENIA.Common.Data.MaximalMetrics;

namespace CYMENIA.Common.Analysis.Studies.TrainingZones
{
    public class TrainingZoneDataSelector
    {
        public readonly TrainingZoneContainer TrainingZones;
        public readonly TrainingZoneContainer OriginalCalculatedTrainingZones;
        public readonly VentilatoryThresholdMetrics ThresholdMetrics;

        /// <summary>
        /// These start as the threshold metrics' values and are replaced by the chosen container's
        /// values when zones come from the session or from the computed set.
        /// </summary>
        public readonly Threshold? VT1;
        public readonly Threshold? VT2;
        public TrainingZoneDataSelector(IMeasurementSession session, StepTestMetrics metrics, VentilatoryThresholdMetrics thresholdMetrics, MaxMetrics.MaximalMetricsContainer maximalMetrics)
        {
            ThresholdMetrics = thresholdMetrics;
            if (thresholdMetrics != null)
            {
                VT1 = thresholdMetrics.VT1;
                VT2 = thresholdMetrics.VT2;
            }

            // session must not be null. metrics is used whenever computed zones are absent,
            // because both fallback branches below call it.
            if (session.ThresholdZones != null && session.ThresholdZones.IsEdited)
            {
                this.TrainingZones = session.ThresholdZones;
                VT1 = this.TrainingZones.VT1;
                VT2 = this.TrainingZones.VT2;
            }
            else if (thresholdMetrics?.ComputedTrainingZones != null)
            {
                this.TrainingZones = thresholdMetrics.ComputedTrainingZones;
                VT1 = this.TrainingZones.VT1;
                VT2 = this.TrainingZones.VT2;
            }
            else
            {
                this.TrainingZones = metrics.CreateDefaultTraingingZones(maximalMetrics);
            }

            if (this.TrainingZones == null)
            {
                this.TrainingZones = TrainingZoneContainer.CreateEmpty();
            }

            // The calculated zones, or the defaults when none exist, regardless of user edits.
            // When TrainingZones also came from the computed set, both fields refer to the same
            // object.
            if (thresholdMetrics?.ComputedTrainingZones != null)
            {
                OriginalCalculatedTrainingZones = thresholdMetrics.ComputedTrainingZones;
            }
            else
            {
                OriginalCalculatedTrainingZones = metrics.CreateDefaultTraingingZones(maximalMetrics);
            }

            // UpdateVT runs on the selected container, which in the first two cases is the very
            // object held by the session or by the threshold metrics.
            if (VT1.HasValue)
            {
                this.TrainingZones.UpdateVT(1, VT1.Value, false);
            }

            if (VT2.HasValue)
            {
                this.TrainingZones.UpdateVT(2, VT2.Value, false);
            }
        }
        /// <summary>
        /// Like the VentilatoryTrainingZoneFactory method of the same name, but always marks the
        /// result as user-edited. The result is null when VT2's heart rate is below VT1's or either
        /// heart rate is zero.
        /// </summary>
        public static TrainingZoneContainer CalculateZonesFromVTTimeStamp(TimeSpan vt1Time, TimeSpan vt2Time, VentilatoryThresholdMetrics thresholdMetrics)
        {
            var vt1 = thresholdMetrics.Converter.ThresoldAtTime(vt1Time);
            var vt2 = thresholdMetrics.Converter.ThresoldAtTime(vt2Time);
            return VentilatoryTrainingZoneFactory.Create(vt1, vt2, thresholdMetrics.IntensityUnit, true);
        }
        public static TrainingZoneContainer CalculateZonesFromVTHeartRate(double vt1bpm, double vt2bpm, VentilatoryThresholdMetrics thresholdMetrics)
        {
            var vt1 = thresholdMetrics.Converter.ThresoldAtHeartRate(vt1bpm);
            var vt2 = thresholdMetrics.Converter.ThresoldAtHeartRate(vt2bpm);
            return VentilatoryTrainingZoneFactory.Create(vt1, vt2, thresholdMetrics.IntensityUnit, true);
        }

    }
}
