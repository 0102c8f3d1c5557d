/*
 * Turns a performed protocol into one averaged sample per qualifying step, pairing heart rate, VO2
 * per weight and load over the last minute of the step. ProtocolStepAvgs filters steps by phase
 * and valid duration and averages each series over that window through
 * AverageMeasurementDataHelper. It keeps a step only when both physiological averages exist and
 * are non-zero. ProtocolStepAvg stores each result and scales its intensity by the unit it was
 * recorded in.
 */
using System;
using System.Collections.Generic;
using MathNet.Numerics;
using CYMENIA.Common.Analysis.Studies.Average;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Analysis.Studies.StepTest
{
    /// <summary>
    /// One averaged step; Time holds the step's end time, not its start.
    /// </summary>
    public class ProtocolStepAvg
    {
        public readonly TimeSpan Time;
        public readonly double Vo2ByWeight;
        public readonly double Hr;
        public readonly double Intensity;
        public readonly MeasurementUnit IntensityUnits;

        public ProtocolStepAvg(TimeSpan time, double vo2ByWeight, double hr, double intensity, MeasurementUnit units)
        {
            Time = time;
            Vo2ByWeight = vo2ByWeight;
            Hr = hr;
            Intensity = intensity;
            IntensityUnits = units;
        }

        public double LoadWithUnits()
        {
            return (Intensity * GetStepUnitsCoef(IntensityUnits));
        }

        /// <summary>
        /// Returns a fixed factor for MilesPerHour and 1 for every other unit, so LoadWithUnits
        /// leaves those other intensities unchanged.
        /// </summary>
        public static double GetStepUnitsCoef(MeasurementUnit units)
        {
            switch (units)
            {
                case MeasurementUnit.MilesPerHour:
                    return 0.6213712096214294;
                default:
                    return 1;
            }
        }
    }

    /// <summary>
    /// Filled entirely by the constructor. It stays empty when the protocol, VO2 or heart-rate data
    /// are null, or when either series has the wrong MeasurementType; intensity data is optional.
    /// </summary>
    public class ProtocolStepAvgs : List<ProtocolStepAvg>
    {

        public ProtocolStepAvgs(ProtocolActualData protocol, IMeasurementData vo2ByWeight, IMeasurementData heartRate, IMeasurementData intensity)
        {
            if (protocol == null || vo2ByWeight == null || heartRate == null)
            {
                return;
            }

            if (heartRate.MeasurementType != MeasurementType.HeartRate)
            {
                return;
            }

            if (vo2ByWeight.MeasurementType != MeasurementType.OxygenConsumptionByWeight)
            {
                return;
            }

            foreach (var step in protocol.Steps)
            {
                if (step.PhaseType == ProtocolPhaseType.None
                    || step.PhaseType == ProtocolPhaseType.IntervalTest
                    || step.PhaseType == ProtocolPhaseType.FiveOneFiveTest)
                {
                    if (step.IsDurationValid())
                    {
                        var duration = step.Duration;
                        var stepEndTime = step.Time + duration;
                        // The window is the last min(duration, 60) seconds of the step. A step at
                        // 2:00 lasting 3:00 averages 4:00–5:00, while a 40-second step is averaged
                        // over its whole length.
                        var avgStartTime = stepEndTime - TimeSpan.FromSeconds(Math.Min(duration.TotalSeconds, 60));

                        double heartRateAvg;
                        var heartRateAvgValid = AverageMeasurementDataHelper.CalculateAverageMeasurementInTimeRange(heartRate, avgStartTime, stepEndTime, out heartRateAvg);
                        double vo2ByWeightAvg;
                        var vo2ByWeightAvgValid = AverageMeasurementDataHelper.CalculateAverageMeasurementInTimeRange(vo2ByWeight, avgStartTime, stepEndTime, out vo2ByWeightAvg);

                        // The programmed step value is the load unless an intensity series is
                        // supplied and averages successfully in the window; then the measured
                        // average replaces it.
                        double stepLevel = step.Value;
                        double intensityAvg;
                        if (intensity != null && AverageMeasurementDataHelper.CalculateAverageMeasurementInTimeRange(intensity, avgStartTime, stepEndTime, out intensityAvg))
                        {
                            stepLevel = intensityAvg;
                        }

                        // A step whose heart-rate or VO2 average fails, or is zero by
                        // MathUtil.IsZero, is dropped without notice, so the list can hold fewer
                        // entries than the protocol has steps.
                        if (heartRateAvgValid)
                        {
                            if (vo2ByWeightAvgValid && !MathUtil.IsZero(heartRateAvg) && !MathUtil.IsZero(vo2ByWeightAvg))
                            {
                                this.Add(new ProtocolStepAvg(stepEndTime, vo2ByWeightAvg, heartRateAvg, stepLevel, protocol.StepIntensityUnits));
                            }
                        }
                    }
                }
            }
        }

    }
}
