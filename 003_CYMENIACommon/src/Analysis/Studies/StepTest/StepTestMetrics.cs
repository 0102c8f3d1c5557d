/*
 * Computes step-test results from one measurement session, all inside the constructor. First it
 * builds per-step averages of VO2 by weight, heart rate and intensity. It then picks a run of
 * consecutive steps where VO2 against heart rate fits a line with an R value of at least 0.95, and
 * fits load against heart rate and VO2 over that same run. It finds the VO2 peak over the testing
 * phase and reads the other maxima from a short window around that peak. The stored fits and
 * maxima later feed the VO2max scale and the training zones, which are built on request.
 */
namespace CYMENIA.Common.Analysis.Studies.StepTest
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using CYMENIA.Common.Analysis.Studies.MaximalMetrics;
    using CYMENIA.Common.Analysis.Studies.Protocol;
    using CYMENIA.Common.Analysis.Studies.TrainingZones;
    using CYMENIA.Common.Analysis.Studies.VentilatoryThreshold;
    using CYMENIA.Common.Data;
    using PointValue = CYMENIA.Common.Analysis.Studies.PointValue;
    using CYMENIA.Common.Data.MaximalMetrics;
    using CYMENIA.Common.Data.Protocols;
    using CYMENIA.Common.Data.TrainingZones;
    using CYMENIA.Common.Data.TypeExtensions;
    using CYMENIA.Common.DataProcessing;

    /// <summary>
    /// Every property is settled once the constructor returns; only the Create methods below do
    /// further work, and they read the stored fits and athlete data.
    /// </summary>
    public class StepTestMetrics : IAnalysisItem
    {
        public string Name => "StepTestMetrics";
        public readonly StepTestAthlete Athlete;
        public readonly IMeasurementSession Session;
        public MaximalMetricsContainer MaximalMetrics { get; private set; }

        /// <summary>
        /// Indexed by step position; all three linear fits read their points from these averages by
        /// index.
        /// </summary>
        public ProtocolStepAvgs StepAvgs { get; private set; }
        public LinearRelationship Vo2ToHr { get; private set; }
        /// <summary>
        /// Holds the first and last step index of the fitted run, not a data point.
        /// </summary>
        public PointValue Vo2ToHrRange { get; private set; }
        public LinearRelationship LoadToHr { get; private set; }
        public PointValue LoadToHrRange { get; private set; }
        public LinearRelationship LoadToVo2 { get; private set; }
        public PointValue LoadToVo2Range { get; private set; }
        public ProtocolActualData ProtocolData { get; private set; }
        public readonly VentilatoryThresholdMetrics ThresholdMetrics;

        /// <summary>
        /// Comes from the protocol's intensity type. The units start at that type's defaults and
        /// are replaced by the recorded channel's units, or by the protocol step units when no
        /// intensity channel exists.
        /// </summary>
        public MeasurementType IntensityMeasurementType { get; private set; }
        public CYMENIA.Common.Data.Units.MeasurementUnit IntensityMeasurementUnits { get; private set; }
        private readonly IMeasurementFactory Factory;

        public StepTestMetrics(IMeasurementFactory factory, IMeasurementSession session, MeasurementDataSet measurements, StepTestAthlete athlete, ProtocolActualData protocolData, VentilatoryThresholdMetrics ventilatoryMetrics)
        {
            this.Factory = factory;
            this.Athlete = athlete;
            this.Session = session;
            this.ProtocolData = protocolData;
            this.ThresholdMetrics = ventilatoryMetrics;

            // Missing channels are replaced by empty data from the factory, so the maximum
            // searches below get a data object rather than null.
            IMeasurementData vo2 = this.FindMeasurementsDataOrEmpty(measurements, MeasurementType.OxygenConsumptionByWeight);
            IMeasurementData hr = this.FindMeasurementsDataOrEmpty(measurements, MeasurementType.HeartRate);
            IMeasurementData ventilation = this.FindMeasurementsDataOrEmpty(measurements, MeasurementType.Ventilation);
            IMeasurementData tidalVolume = this.FindMeasurementsDataOrEmpty(measurements, MeasurementType.TidalVolume);
            IMeasurementData respFreq = this.FindMeasurementsDataOrEmpty(measurements, MeasurementType.RespiratoryFrequency);
            // Stays null when the session recorded no intensity channel. In that case the work
            // rate is taken from the protocol steps instead, and null is what ProtocolStepAvgs
            // receives.
            IMeasurementData intensity = null;

            this.IntensityMeasurementType = ProtocolIntensityTypeHelper.GetMeasurementType(protocolData.IntensityType);
            this.IntensityMeasurementUnits = MeasurementTypeUnits.DefaultUnits(this.IntensityMeasurementType);
            if (measurements.ContainsMeasurementData(this.IntensityMeasurementType))
            {
                intensity = measurements.FindMeasurementsData(this.IntensityMeasurementType);
                if (intensity != null)
                {
                    this.IntensityMeasurementUnits = intensity.MeasurementUnit;
                }
            }

            // Must be built before FindLinearities, which reads every fit point from StepAvgs.
            this.StepAvgs = new ProtocolStepAvgs(protocolData, vo2, hr, intensity);

            bool foundLiniarity = this.FindLinearities();

            // With no usable run, all fits and ranges get zero values so the properties are not
            // left null.
            if (!foundLiniarity)
            {
                this.Vo2ToHr = new LinearRelationship(0, 0, 0);
                this.Vo2ToHrRange = new PointValue(0, 0);
                this.LoadToHr = new LinearRelationship(0, 0, 0);
                this.LoadToHrRange = new PointValue(0, 0);
                this.LoadToVo2 = new LinearRelationship(0, 0, 0);
                this.LoadToVo2Range = new PointValue(0, 0);
            }

            // Passed as the skip count to every maximum search below.
            const int skipMeasureCount = 5;

            TimeSpanRange testingPhaseTimes = protocolData.FindTestingPhaseStartEnd();
            // A testing phase shorter than one second keeps its start and is stretched to the
            // session's elapsed time.
            if (testingPhaseTimes.TotalSeconds < 1)
            {
                testingPhaseTimes = new TimeSpanRange(testingPhaseTimes.Min, session.ElapsedTime);
            }

            // The VO2 peak is searched over the whole testing phase after weighting by respiratory
            // frequency; the search blocks on Result. The peak's time then anchors all the other
            // maxima.
            MeasurementDataPoint maxVo2 = this.FindVo2MaxWeighted(vo2, respFreq, testingPhaseTimes, skipMeasureCount).Result;

            TimeSpan maxVo2StartTime = maxVo2.Time - TimeSpan.FromSeconds(10);
            TimeSpan maxVo2EndTime = maxVo2.Time + TimeSpan.FromSeconds(4);

            // The window runs from 10 s before the VO2 peak to 4 s after it, clamped to the
            // testing phase. For a peak at 725 s in a phase of 100–727 s, the window is 715–727 s.
            TimeSpanRange maxVo2TimeRange = new TimeSpanRange(maxVo2StartTime < testingPhaseTimes.Min ? testingPhaseTimes.Min : maxVo2StartTime, maxVo2EndTime > testingPhaseTimes.Max ? testingPhaseTimes.Max : maxVo2EndTime);

            MeasurementDataPoint maxHr = this.FindMax(hr, maxVo2TimeRange, skipMeasureCount).Result;
            MeasurementDataPoint maxVentilation = this.FindMax(ventilation, maxVo2TimeRange, skipMeasureCount).Result;
            MeasurementDataPoint maxTidalVolume = this.FindMax(tidalVolume, maxVo2TimeRange, skipMeasureCount).Result;
            MeasurementDataPoint maxRespFreq = this.FindMax(respFreq, maxVo2TimeRange, skipMeasureCount).Result;

            MeasurementDataPoint maxWorkRate = MeasurementDataPoint.Zero;
            if (intensity != null)
            {
                // With recorded intensity, the work rate is the smoothed maximum in the same
                // window as the other maxima.
                maxWorkRate = this.FindMax(intensity, maxVo2TimeRange, skipMeasureCount).Result;
            }
            else
            {
                // Without recorded intensity, the work rate is the protocol step value at the peak
                // time, and the units switch to the protocol's step units.
                maxWorkRate = this.FindProtocolIntensityAtTime(protocolData, testingPhaseTimes, maxVo2.Time);
                this.IntensityMeasurementUnits = protocolData.StepIntensityUnits;
            }

            // Every value is rounded to two decimals. The VO2 peak time is stored as the time of
            // the maxima.
            this.MaximalMetrics = MaximalMetricsFactory.Create(Math.Round(maxVo2.Value, 2), Math.Round(maxHr.Value, 2), Math.Round(maxWorkRate.Value, 2), Math.Round(maxVentilation.Value, 2), Math.Round(maxTidalVolume.Value, 2), Math.Round(maxRespFreq.Value, 2), maxVo2.Time, this.IntensityMeasurementUnits);
        }

        public Vo2MaxScale CreateVo2MaxScale(double vo2MaxByWeight)
        {
            // Ranks the given VO2max against ranges built for the athlete's sex and age.
            return new Vo2MaxScale(vo2MaxByWeight, this.Athlete.Sex, this.Athlete.Age);
        }

        public TrainingZoneContainer CreateDefaultTraingingZones(MaximalMetricsContainer maximalMetrics)
        {
            // Null maximal metrics give an empty zone container instead of an exception.
            if (maximalMetrics == null)
            {
                return TrainingZoneContainer.CreateEmpty();
            }
            return this.CreateDefaultTraingingZones(maximalMetrics.Vo2.Value);
        }

        public TrainingZoneContainer CreateDefaultTraingingZones(double vo2MaxByWeight)
        {
            // Uses the VO2-to-HR and load-to-VO2 fits, which are all zeros when FindLinearities
            // found no run.
            return TrainingZonesFactory.CreateFromLinearRelationship(vo2MaxByWeight, this.Athlete.WeightKilograms, this.Vo2ToHr, this.LoadToVo2, this.IntensityMeasurementUnits);
        }

        private IMeasurementData FindMeasurementsDataOrEmpty(MeasurementDataSet data, MeasurementType type)
        {
            IMeasurementData result = data.FindMeasurementsData(type);
            if (result == null)
            {
                // The fallback is created with the type's default units and null contents.
                return this.Factory.Create(MeasurementIdentifier.Create(type), type.DefaultUnits(), null, null);
            }
            return result;
        }

        private async Task<MeasurementDataPoint> FindVo2MaxWeighted(IMeasurementData measure, IMeasurementData respiratoryData, TimeSpanRange timeRange, int skipCount)
        {
            if (measure == null)
            {
                return MeasurementDataPoint.Zero;
            }
            // Samples are weighted by respiratory frequency before the maximum search. This is the
            // only search that uses the WeightedMaximalData use case.
            var vo2Factory = new RespiratoryFrequencyWeightedSampleFactory(respiratoryData);
            IMeasurementData data = await MeasurementDataProcessorHelper.ProcessAsync(this.Factory, measure, null, MeasurementDataProcessorFactory.UseCase.WeightedMaximalData, vo2Factory);
            return data.FindMax(timeRange, skipCount);
        }

        private async Task<MeasurementDataPoint> FindMax(IMeasurementData measure, TimeSpanRange timeRange, int skipCount)
        {
            if (measure == null)
            {
                return MeasurementDataPoint.Zero;
            }
            // Smooths the series with the MaximalData use case and then takes the maximum within
            // the range.
            return (await SmoothMeasurements(this.Factory, measure)).FindMax(timeRange, skipCount);
        }

        /// <summary>
        /// Walks the steps that have a valid duration and start inside the range. It returns at
        /// once the step whose span contains timeAt. Otherwise it keeps the latest-starting step
        /// seen, so the steps need not be sorted. For steps starting at 0, 60 and 120 s and timeAt
        /// past all of them, the step at 120 s is returned.
        /// </summary>
        private MeasurementDataPoint FindProtocolIntensityAtTime(ProtocolActualData data, TimeSpanRange timeRange, TimeSpan timeAt)
        {
            MeasurementDataPoint result = MeasurementDataPoint.Zero;
            if (data != null && data.Steps != null && data.Steps.Any())
            {
                foreach (ProtocolActualStep step in data.Steps)
                {
                    if (step.IsDurationValid() && timeRange.Includes(step.Time))
                    {
                        TimeSpanRange currentRange = new TimeSpanRange(step.Time, step.EndTime);
                        if (currentRange.Includes(timeAt))
                        {
                            result = new MeasurementDataPoint(step.Time, step.Value);
                            break;
                        }

                        if (result.Time < step.Time)
                        {
                            result = new MeasurementDataPoint(step.Time, step.Value);
                        }
                    }
                }
            }

            return result;
        }

        private static async Task<IMeasurementData> SmoothMeasurements(IMeasurementFactory factory, IMeasurementData data, TimeSpanRange? timeRange = null)
        {
            // The range is passed straight through; no caller in this class supplies one.
            return await MeasurementDataProcessorHelper.ProcessAsync(factory, data, timeRange, MeasurementDataProcessorFactory.UseCase.MaximalData);
        }

        /// <summary>
        /// Compared against the value stored in LinearRelationship.R, which comes from
        /// ComputeRSquared.
        /// </summary>
        private const double MinAcceptableRValue = 0.95;

        /// <summary>
        /// SortLinearities uses the numeric value to break ties, and the higher value wins. On
        /// equal span, Initial beats Both, and Both beats Trailing.
        /// </summary>
        internal enum LinearitySortItemType
        {
            // Do not reorder items, this implicitly dictates order when processing
            Trailing,
            Both,
            Initial,
        }

        /// <summary>
        /// One candidate run of steps. Its default value, with zero indexes and a null
        /// relationship, marks the case where nothing was found.
        /// </summary>
        struct LinearitySortItem
        {
            internal LinearitySortItemType ItemType;
            internal int Start;
            internal int End;
            internal int Span;
            internal LinearRelationship Relationship;

            internal LinearitySortItem(LinearitySortItemType itemType, int start, int end, int span, LinearRelationship relationship)
            {
                this.ItemType = itemType;
                this.Start = start;
                this.End = end;
                this.Span = span;
                this.Relationship = relationship;
            }
        }

        private int GetLinearitySortItemTypeOrder(LinearitySortItemType type)
        {
            return (int)type;
        }

        /// <summary>
        /// Returns false for fewer than two steps. Otherwise it tries the full run first. If that
        /// fails, it trims from the start, from the end, and from both ends, then keeps the best
        /// candidate.
        /// </summary>
        private bool FindLinearities()
        {
            if (this.StepAvgs.Count < 2)
            {
                return false;
            }

            // The smallest run the trimming may leave is the larger of half the steps (rounded up)
            // and steps minus 3, and at least 2 steps, or 3 when there are more than two. For 10
            // steps this gives max(5, 7) = 7. For 4 steps it gives max(2, 1, 3) = 3.
            double minSpan = Math.Max(Math.Ceiling(this.StepAvgs.Count / 2.0), this.StepAvgs.Count - 3);
            if (this.StepAvgs.Count == 2)
            {
                minSpan = Math.Max(minSpan, 2);
            }
            else
            {
                minSpan = Math.Max(minSpan, 3);
            }

            int startIndex = 0;
            int endIndex = this.StepAvgs.Count - 1;

            LinearRelationship fullRelationship = this.GetVo2HrLinearRelationship(startIndex, endIndex);
            LinearRelationship loadHrFullRelationship = this.GetLoadHrLinearRelationship(startIndex, endIndex);
            LinearRelationship loadVo2FullRelationship = this.GetLoadVo2LinearRelationship(startIndex, endIndex);
            // A full run that passes the threshold is used for all three fits without any
            // trimming.
            if (fullRelationship.R >= MinAcceptableRValue)
            {
                this.Vo2ToHr = fullRelationship;
                this.Vo2ToHrRange = new PointValue(startIndex, endIndex);
                this.LoadToHr = loadHrFullRelationship;
                this.LoadToHrRange = this.Vo2ToHrRange;
                this.LoadToVo2 = loadVo2FullRelationship;
                this.LoadToVo2Range = this.Vo2ToHrRange;
                return true;
            }

            int initialStart = startIndex;
            int initialEnd = endIndex;
            LinearRelationship currentRelationship = this.GetVo2HrLinearRelationship(initialStart, endIndex);
            // Drops leading steps while the fit fails and the run still holds more than minSpan
            // steps. With 10 steps and minSpan 7, at most 3 steps are dropped.
            while (currentRelationship.R < MinAcceptableRValue && ((initialEnd - initialStart) + 1) > minSpan)
            {
                ++initialStart;
                currentRelationship = this.GetVo2HrLinearRelationship(initialStart, endIndex);
            }
            // The NaN check makes explicit that an undefined fit never counts as valid.
            bool validInitialRun = currentRelationship.R >= MinAcceptableRValue && !double.IsNaN(currentRelationship.R);

            int trailingStart = startIndex;
            int trailingEnd = endIndex;
            LinearRelationship trailingRelationship = this.GetVo2HrLinearRelationship(trailingStart, trailingEnd);
            // Drops trailing steps under the same stop rule as the leading trim.
            while (trailingRelationship.R < MinAcceptableRValue && ((trailingEnd - trailingStart) + 1) > minSpan)
            {
                --trailingEnd;
                trailingRelationship = this.GetVo2HrLinearRelationship(trailingStart, trailingEnd);
            }
            bool validTrailingRun = trailingRelationship.R >= MinAcceptableRValue && !double.IsNaN(trailingRelationship.R);

            int bothStart = startIndex;
            int bothEnd = endIndex;
            LinearRelationship bothRelationship = this.GetVo2HrLinearRelationship(bothStart, bothEnd);
            // This condition compares the index difference, not the step count, so trimming stops
            // once the run holds at most minSpan + 1 steps. With 10 steps and minSpan 7, one step
            // is cut from each end, leaving 8.
            while (bothRelationship.R < MinAcceptableRValue && (bothEnd - bothStart) > minSpan)
            {
                ++bothStart;
                --bothEnd;
                bothRelationship = this.GetVo2HrLinearRelationship(bothStart, bothEnd);
            }
            bool validBothRun = bothRelationship.R >= MinAcceptableRValue && !double.IsNaN(bothRelationship.R);

            // Spans are index differences (step count minus one); they are used only to rank the
            // candidates.
            int initialSpan = initialEnd - initialStart;
            int trailingSpan = trailingEnd - trailingStart;
            int bothSpan = bothEnd - bothStart;

            var foundLinarity = new List<LinearitySortItem>(3);

            if (validInitialRun)
            {
                foundLinarity.Add(new LinearitySortItem(LinearitySortItemType.Initial, initialStart, initialEnd, initialSpan, currentRelationship));
            }

            if (validTrailingRun)
            {
                foundLinarity.Add(new LinearitySortItem(LinearitySortItemType.Trailing, trailingStart, trailingEnd, trailingSpan, trailingRelationship));
            }

            if (validBothRun)
            {
                foundLinarity.Add(new LinearitySortItem(LinearitySortItemType.Both, bothStart, bothEnd, bothSpan, bothRelationship));
            }

            // Orders candidates by longest span first, with ties broken by item type.
            foundLinarity.Sort(this.SortLinearities);

            LinearitySortItem bestFit;
            if (foundLinarity.Count == 0)
            {
                // When no candidate passes the threshold, any candidate with a numeric R is
                // accepted, so a fit below 0.95 can still be chosen. It is ranked the same way.
                validInitialRun = !double.IsNaN(currentRelationship.R);
                validTrailingRun = !double.IsNaN(trailingRelationship.R);
                validBothRun = !double.IsNaN(bothRelationship.R);
                if (validInitialRun)
                {
                    foundLinarity.Add(new LinearitySortItem(LinearitySortItemType.Initial, initialStart, initialEnd, initialSpan, currentRelationship));
                }

                if (validTrailingRun)
                {
                    foundLinarity.Add(new LinearitySortItem(LinearitySortItemType.Trailing, trailingStart, trailingEnd, trailingSpan, trailingRelationship));
                }

                if (validBothRun)
                {
                    foundLinarity.Add(new LinearitySortItem(LinearitySortItemType.Both, bothStart, bothEnd, bothSpan, bothRelationship));
                }

                foundLinarity.Sort(this.SortLinearities);

                if (foundLinarity.Count == 0)
                {
                    bestFit = default;
                }
                else
                {
                    bestFit = foundLinarity[0];
                }
            }
            else
            {
                bestFit = foundLinarity[0];
            }

            // Only the case where every candidate's R was NaN reaches here, which leads the
            // constructor to use zero fits.
            if (bestFit.Equals(default(LinearitySortItem)))
            {
                return false;
            }

            this.Vo2ToHr = bestFit.Relationship;
            this.Vo2ToHrRange = new PointValue(bestFit.Start, bestFit.End);
            // The load fits are recomputed over the chosen run so all three share one step range.
            this.LoadToHr = this.GetLoadHrLinearRelationship(bestFit.Start, bestFit.End);
            this.LoadToHrRange = this.Vo2ToHrRange;
            this.LoadToVo2 = this.GetLoadVo2LinearRelationship(bestFit.Start, bestFit.End);
            this.LoadToVo2Range = this.Vo2ToHrRange;
            return true;
        }

        /// <summary>
        /// Sorts larger spans first; on equal spans, the higher item-type value goes first.
        /// </summary>
        private int SortLinearities(LinearitySortItem a, LinearitySortItem b)
        {
            if (a.Span == b.Span)
            {
                if (this.GetLinearitySortItemTypeOrder(a.ItemType) >= this.GetLinearitySortItemTypeOrder(b.ItemType))
                {
                    return -1;
                }

                return 1;
            }

            if (a.Span > b.Span)
            {
                return -1;
            }

            return 1;
        }

        private LinearRelationship GetVo2HrLinearRelationship(int startIndex, int endIndex)
        {
            // Each point puts VO2 by weight on X and heart rate on Y for the step at that index.
            var list = new List<PointValue>(endIndex - startIndex + 1);
            for (int i = startIndex; i <= endIndex; ++i)
            {
                list.Add(new PointValue(this.StepAvgs[i].Vo2ByWeight, this.StepAvgs[i].Hr));
            }

            XYDataSet dataSet = new XYDataSet(list);
            return new LinearRelationship(dataSet.Slope, dataSet.YIntercept, dataSet.ComputeRSquared());
        }

        private LinearRelationship GetLoadHrLinearRelationship(int startIndex, int endIndex)
        {
            var list = new List<PointValue>(endIndex - startIndex + 1);
            for (int i = startIndex; i <= endIndex; ++i)
            {
                // Here heart rate is X and intensity is Y.
                list.Add(new PointValue(this.StepAvgs[i].Hr, this.StepAvgs[i].Intensity));
            }

            XYDataSet dataSet = new XYDataSet(list);
            return new LinearRelationship(dataSet.Slope, dataSet.YIntercept, dataSet.ComputeRSquared());
        }

        private LinearRelationship GetLoadVo2LinearRelationship(int startIndex, int endIndex)
        {
            var list = new List<PointValue>(endIndex - startIndex + 1);
            for (int i = startIndex; i <= endIndex; ++i)
            {
                // VO2 by weight is X and intensity is Y.
                list.Add(new PointValue(this.StepAvgs[i].Vo2ByWeight, this.StepAvgs[i].Intensity));
            }

            XYDataSet dataSet = new XYDataSet(list);
            return new LinearRelationship(dataSet.Slope, dataSet.YIntercept, dataSet.ComputeRSquared());
        }
    }
}
