using System;
using System.Linq;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Analysis.Studies.TrainingZones;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TrainingZones;
using TrainingZone = CYMENIA.Common.Data.TrainingZones.TrainingZone;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Analysis.Studies.VentilatoryThreshold
{
    /// <summary>
    /// Builds VT1 and VT2 from three signals (ventilation, oxygen equivalent and breathing rate),
    /// each fitted separately, then averages the estimates that agree.
    /// </summary>
    public class VentilatoryThresholdMetrics : IAnalysisItem
    {
        public readonly HeartRateConverter Converter;

        /// <summary>
        /// If the computed VT1 and VT2 values do not differ for more than this threshold ...
        /// </summary>
        readonly int MAX_HR_DIFF = 10;

        /// <summary>
        /// If the computed VT1 and VT2 values do not differ for more than this threshold ...
        /// </summary>
        readonly int MAX_VO2_DIFF = 1000;

        /// <summary>
        /// The largest time gap allowed when looking up the measurement closest to a threshold
        /// time.
        /// </summary>
        readonly TimeSpan VTTimeTolerance = TimeSpan.FromSeconds(5);

        public readonly ProtocolIntensityType IntensityType;

        /// <summary>
        /// The units the step intensity was taken during the session.  Since these may vary, we store it
        /// and convert when needed.
        /// </summary>
        public readonly MeasurementUnit IntensityUnit;

        public readonly MeasurementType IntensityMeasurementType;

        private readonly StepTestAthlete Athlete;
        private readonly IMeasurementSession Session;
        private readonly MeasurementDataSet Measurements;
        private readonly IMeasurementData HRData;
        private readonly IMeasurementData VO2Data;
        private readonly IMeasurementData VCO2Data;
        private readonly IMeasurementData IntensityData;
        private readonly IMeasurementData VeData;
        private readonly IMeasurementData EqO2Data;
        private readonly IMeasurementData RfData;

        private bool IntensityUsesTargetMeasurement;

        public string Name => "VentilatoryThresholdMetrics";

        /// <summary>
        /// Any exception during the analysis is swallowed. The threshold properties then stay null,
        /// and Converter may also stay null.
        /// </summary>
        public VentilatoryThresholdMetrics(StepTestAthlete athlete, IMeasurementSession session, MeasurementDataSet measurementData, ProtocolActualData protocolData)
        {
            Athlete = athlete;
            Session = session;
            Measurements = measurementData;
            IntensityType = protocolData.IntensityType;
            IntensityUnit = protocolData.StepIntensityUnits;

            HRData = Measurements.FindMeasurementsData(MeasurementType.HeartRate);
            VO2Data = Measurements.FindMeasurementsData(MeasurementType.OxygenConsumption);
            VCO2Data = Measurements.FindMeasurementsData(MeasurementType.CarbonDioxideProduction);

            // Without heart rate or VO2 the object stays empty. Converter, the data sets and
            // VT1/VT2 are all left null.
            if (HRData == null || VO2Data == null)
            {
                return;
            }

            var intensityRawMeasureType = ProtocolIntensityTypeHelper.GetMeasurementType(protocolData.IntensityType);
            // A measured intensity is preferred. If none was measured, the protocol's target
            // intensity is used, and values are then read through the linear model instead of by
            // lookup.
            if (Measurements.ContainsMeasurementData(intensityRawMeasureType))
            {
                IntensityUsesTargetMeasurement = false;
                IntensityData = Measurements.FindMeasurementsData(intensityRawMeasureType);
            }
            else
            {
                IntensityUsesTargetMeasurement = true;
                IntensityData = Measurements.FindMeasurementsData(ProtocolIntensityTypeHelper.GetTargetMeasurementType(IntensityType));
            }
            if (IntensityData != null)
            {
                IntensityMeasurementType = IntensityData.MeasurementType;
            }

            VeData = Measurements.FindMeasurementsData(MeasurementType.Ventilation);
            RfData = Measurements.FindMeasurementsData(MeasurementType.RespiratoryFrequency);
            EqO2Data = Measurements.FindMeasurementsData(MeasurementType.EqO2);
            // EqO2 is not always recorded; VentilationVO2 is used in its place when it is missing.
            if (EqO2Data == null)
            {
                EqO2Data = Measurements.FindMeasurementsData(MeasurementType.VentilationVO2);
            }

            try
            {
                // All curve fitting is restricted to the window between the end of the warm-up and
                // the start of the cool-down.
                FindTestingPhaseStartEnd(session, protocolData, out var warmUpEndSeconds, out var coolDownStartSeconds);
                Converter = new HeartRateConverter(warmUpEndSeconds, coolDownStartSeconds, HRData, VO2Data, IntensityData, VCO2Data);

                VeSet = CalculateVT(VeData, warmUpEndSeconds, coolDownStartSeconds, out var ventilationVt1, out var ventilationVt2);
                VeThreshold1 = ventilationVt1;
                VeThreshold2 = ventilationVt2;

                EqO2Set = CalculateVT(EqO2Data, warmUpEndSeconds, coolDownStartSeconds, out var oxygenVt1, out var oxygenVt2);
                EqO2Threshold1 = oxygenVt1;
                EqO2Threshold2 = oxygenVt2;

                RfSet = CalculateVT(RfData, warmUpEndSeconds, coolDownStartSeconds, out var respirationVt1, out var respirationVt2);
                RfThreshold1 = respirationVt1;
                RfThreshold2 = respirationVt2;

                // Each threshold is the mean of whichever of the three signals produced an
                // estimate, and needs at least two of them.
                var vt1Threshold = VentilatoryThresholdCalculations.EvaluateThreshold(VeThreshold1, EqO2Threshold1, RfThreshold1);
                var vt2Threshold = VentilatoryThresholdCalculations.EvaluateThreshold(VeThreshold2, EqO2Threshold2, RfThreshold2);

                // An estimate is dropped when its sources disagree by more than 10 bpm in heart
                // rate or more than 1000 in VO2.
                if (vt1Threshold != null && ValidateVTStatistics(vt1Threshold))
                {
                    VT1 = vt1Threshold.FinalValue;
                    VT1Statistics = vt1Threshold.Statistics;
                }

                if (vt2Threshold != null && ValidateVTStatistics(vt2Threshold))
                {
                    VT2 = vt2Threshold.FinalValue;
                    VT2Statistics = vt2Threshold.Statistics;
                }

                // Training zones are built only when both thresholds passed validation.
                if (VT1 != null && VT2 != null)
                {
                    ComputedTrainingZones = VentilatoryTrainingZoneFactory.Create(VT1.Value, VT2.Value, IntensityUnit, false);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the fitted data set, or null if building it failed. An exception leaves both
        /// thresholds null.
        /// </summary>
        private VentilatoryDataSeriesSet CalculateVT(IMeasurementData data, double startTime, double endTime, out Threshold? vt1, out Threshold? vt2)
        {
            VentilatoryDataSeriesSet dataSet = null;
            vt1 = null;
            vt2 = null;

            try
            {
                dataSet = VentilatoryThresholdCalculations.PolynomialSpline(new VentilatoryDataSeries(data, startTime, endTime), out var vt1Index, out var vt2Index);

                if (vt1Index != null)
                {
                    vt1 = CreateThresholdAtTime(TimeSpan.FromSeconds(dataSet.raw.X[vt1Index.Value]));
                }

                if (vt2Index != null)
                {
                    vt2 = CreateThresholdAtTime(TimeSpan.FromSeconds(dataSet.raw.X[vt2Index.Value]));
                }

                // Removes thresholds whose time falls outside the testing window.
                vt1 = ValidateVT(vt1, startTime, endTime);
                vt2 = ValidateVT(vt2, startTime, endTime);
            }
            catch (Exception)
            {
            }

            return dataSet;
        }

        private Threshold? ValidateVT(Threshold? value, double startTime, double endTime)
        {
            if (value == null)
            {
                return null;
            }

            if (value.Value.TimeInSeconds < startTime)
            {
                return null;
            }

            if (value.Value.TimeInSeconds > endTime)
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Perform checks on the computed VT [Ventilatory Threshold] to ensure sufficient
        /// validity.
        /// </summary>
        private bool ValidateVTStatistics(VentilatoryThresholdCalculations.VentilatoryThresholds threshold)
        {
            if (threshold == null)
            {
                return false;
            }

            var hrGood = threshold.Statistics.HeartRateValue <= MAX_HR_DIFF;
            var vo2Good = threshold.Statistics.VO2Value <= MAX_VO2_DIFF;
            return hrGood && vo2Good;
        }

        // Training zone displayed in Ventilatory VT Page
        public TrainingZoneContainer ComputedTrainingZones { get; private set; }

        public VentilatoryDataSeriesSet VeSet { get; private set; }
        public VentilatoryDataSeriesSet EqO2Set { get; private set; }
        public VentilatoryDataSeriesSet RfSet { get; private set; }

        public Threshold? VeThreshold1 { get; private set; }
        public Threshold? VeThreshold2 { get; private set; }
        public Threshold? EqO2Threshold1 { get; private set; }
        public Threshold? EqO2Threshold2 { get; private set; }
        public Threshold? RfThreshold1 { get; private set; }
        public Threshold? RfThreshold2 { get; private set; }

        // Final results VT1/VT2 from spline derivative - displayed in report summary tables.
        public Threshold? VT1 { get; private set; }
        public Threshold? VT1Statistics { get; private set; }
        public Threshold? VT2 { get; private set; }
        public Threshold? VT2Statistics { get; private set; }

        /// <summary>
        /// If there is no warm-up step, the window starts at 0. If there is no cool-down step, it
        /// ends at the session's elapsed time. When a phase appears more than once, the last step
        /// of that phase wins.
        /// </summary>
        private void FindTestingPhaseStartEnd(IMeasurementSession session, ProtocolActualData protocolData, out double warmUpEndSeconds, out double coolDownStartSeconds)
        {
            warmUpEndSeconds = 0;
            coolDownStartSeconds = session.ElapsedTime.TotalSeconds;

            foreach (var step in protocolData.Steps)
            {
                if (step.PhaseType.Equals(ProtocolPhaseType.WarmUp))
                {
                    warmUpEndSeconds = step.Time.TotalSeconds + step.Duration.TotalSeconds;
                }
                else if (step.PhaseType.Equals(ProtocolPhaseType.CoolDown))
                {
                    coolDownStartSeconds = step.Time.TotalSeconds;
                }
            }
        }

        public TrainingZone CalculateTrainingZone(int zoneDivider, double hr, double? intensity = null, double? calories = null)
        {
            return VentilatoryTrainingZoneFactory.CalculateTrainingZone(this, zoneDivider, hr, intensity, calories);
        }

        private Threshold CreateThresholdAtTime(TimeSpan vtTime)
        {
            // We find the closest measurement results and use them.
            // Converter cannot give us measurements at specific time - it only has the linear regression model.
            double hrAtVtTime = HRData.FindAtTime(vtTime, VTTimeTolerance).Value;
            // Some tests (working on the electronic bike only) make a single step in the protocol (test). This is a valid use case.
            // The VT is not computed then, however, we cannot simply return the Converter.ThresoldAtTime in such a case
            // because the predicted thresholds must be within the test (session) bounds.
            // Still, it is useful to show the VT even with this "light test" version. Therefore, we have to populate
            // all values at the closest measured point. We do that with DataSeries, which offers FindAtTime method.
            // The values in the test results displayed do not match a prediction from the linear regression, but they are close enough
            double vo2AtVtTime = VO2Data.FindAtTime(vtTime, VTTimeTolerance).Value;
            double vcO2AtVtTime = 0.0;
            double intensityAtVtTime = 0.0;
            if (IntensityData != null)
            {
                if (IntensityUsesTargetMeasurement)
                {
                    // Target intensity comes from the linear model, not from a direct lookup.
                    intensityAtVtTime = Converter.TimeToIntensity(vtTime);
                }
                else
                {
                    intensityAtVtTime = IntensityData.FindAtTime(vtTime, VTTimeTolerance).Value;
                }
            }
            if (VCO2Data != null)
            {
                // That is a fallback. In the unlikely/unwanted situation where we do not actually have the VCO2.
                vcO2AtVtTime = VCO2Data.FindAtTime(vtTime, VTTimeTolerance).Value;
            }
            return new Threshold(vtTime, hrAtVtTime, vo2AtVtTime, intensityAtVtTime, vcO2AtVtTime);
        }
    }
}
