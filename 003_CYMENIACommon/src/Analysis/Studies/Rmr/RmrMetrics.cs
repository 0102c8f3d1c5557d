using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Analysis.Studies.Calories;
using CYMENIA.Common.Analysis.Studies.HeartRate;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Protocols.Plans;

namespace CYMENIA.Common.Analysis.Studies.Rmr
{
    /// <summary>
    /// Resting-test results. Gas values are averaged over the steady state: the five minutes of the
    /// measurement phase in which VO2 varies least (the whole phase when it is shorter). The
    /// settle-in phase never counts. Energy comes from the Weir equation, the predicted value from
    /// Mifflin-St Jeor, and the daily totals from the activity level and weight-loss goal of the
    /// resting-test plan.
    /// </summary>
    public class RmrMetrics : IAnalysisItem
    {
        /// <summary>
        /// Length of the steady-state window searched for inside the measurement phase.
        /// </summary>
        private static readonly TimeSpan SteadyStateDuration = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Resting heart rate is the lowest one-minute average heart rate of the measurement phase.
        /// </summary>
        private static readonly TimeSpan RestingHrDuration = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Without CO2 data VCO2 is taken as 0.85 × VO2, the RQ the report's technical details name.
        /// </summary>
        private const double AssumedRer = 0.85;

        /// <summary>
        /// Energy stored in one kilogram of body weight (about 3500 kcal per pound).
        /// </summary>
        private const double KcalPerKilogram = 7700.0;

        private const double DaysPerWeek = 7.0;

        public string Name => "RmrMetrics";

        public readonly IMeasurementSession Session;

        private readonly RmrAthlete athlete;

        public RmrMetrics(IMeasurementSession session, MeasurementDataSet measurements, RmrAthlete athlete, ProtocolActualData protocolData)
        {
            this.Session = session;
            this.athlete = athlete;

            // Sessions without a resting-test plan get the plan defaults: sedentary, maintain
            // weight, goal weight equal to the current weight.
            RestingTestPlan plan = session.CheckProtcolPlanType(ProtocolPlanType.RestingTest) ? new RestingTestPlan(session.ProtocolPlan) : null;
            this.ActivityLevelEnum = plan?.RmrActivityLevel ?? RmrActivityLevels.Sedentary;
            this.WeightLossGoalEnum = plan?.RmrWeightLossGoal ?? RmrWeightLossGoals.MaintainWeight;

            TimeSpanRange measurementRange = FindMeasurementRange(session, plan, protocolData);
            List<MeasurementDataPoint> vo2Points = FindPoints(measurements, MeasurementType.OxygenConsumption, measurementRange);
            TimeSpanRange steadyRange = FindSteadyStateRange(vo2Points, measurementRange);

            this.CalculateGasExchange(measurements, steadyRange);
            this.CalculateHeartRate(measurements, measurementRange, steadyRange);
            this.CalculateBody();
            this.CalculateEnergyBalance(plan);
        }

        #region Gas exchange

        public bool HasVo2Data { get; private set; }

        public bool HasCo2Data { get; private set; }

        /// <summary>
        /// Measured resting energy expenditure in kcal/day, rounded to whole kilocalories.
        /// </summary>
        public double Ree { get; private set; }

        public double AvgRer { get; private set; }

        /// <summary>
        /// Carbohydrate and fat shares, in whole percent, of the energy burned at rest; zero without
        /// CO2 data.
        /// </summary>
        public double AvgChoPercentage { get; private set; }

        public double AvgFatPercentage { get; private set; }

        public double AvgVo2Kg { get; private set; }

        public double AvgVco2Kg { get; private set; }

        public double AvgVe { get; private set; }

        public double AvgTv { get; private set; }

        public double AvgRf { get; private set; }

        public double AvgFeO2 { get; private set; }

        public double AvgFeCO2 { get; private set; }

        private void CalculateGasExchange(MeasurementDataSet measurements, TimeSpanRange steadyRange)
        {
            // VO2 and VCO2 are in mL/min.
            double vo2 = Average(FindPoints(measurements, MeasurementType.OxygenConsumption, steadyRange));
            double vco2 = Average(FindPoints(measurements, MeasurementType.CarbonDioxideProduction, steadyRange));

            this.HasVo2Data = vo2 > 0;
            this.HasCo2Data = this.HasVo2Data && vco2 > 0;

            if (this.HasVo2Data)
            {
                // Weir: REE [kcal/day] = (3.94 × VO2 + 1.1 × VCO2) [L/min] × 1440; the converter
                // gives kcal per hour.
                double weirVco2 = this.HasCo2Data ? vco2 : vo2 * AssumedRer;
                this.Ree = Math.Round(CaloriesConverter.Vo2ToCalories(vo2, weirVco2) * 24.0);
            }

            if (this.HasCo2Data)
            {
                this.AvgRer = vco2 / vo2;
                // Frayn's oxidation rates weighted by 4 kcal/g carbohydrate and 9 kcal/g fat.
                this.AvgChoPercentage = ZeroIfNaN(SubstrateUtilizationConverter.CalculateCarbohydratePercentageUtilization(vo2, vco2));
                this.AvgFatPercentage = ZeroIfNaN(SubstrateUtilizationConverter.CalculateFatPercentageUtilization(vo2, vco2));
            }

            double weight = this.athlete.WeightKilograms;
            if (weight > 0)
            {
                this.AvgVo2Kg = vo2 / weight;
                this.AvgVco2Kg = vco2 / weight;
            }

            this.AvgVe = Average(FindPoints(measurements, MeasurementType.Ventilation, steadyRange));
            this.AvgTv = Average(FindPoints(measurements, MeasurementType.TidalVolume, steadyRange));
            this.AvgRf = Average(FindPoints(measurements, MeasurementType.RespiratoryFrequency, steadyRange));
            this.AvgFeO2 = Average(FindPoints(measurements, MeasurementType.FractionOfExpiredOxygen, steadyRange));
            this.AvgFeCO2 = Average(FindPoints(measurements, MeasurementType.FractionOfExpiredCO2, steadyRange));
        }

        #endregion

        #region Heart rate

        public bool HasHrData { get; private set; }

        /// <summary>
        /// The lowest one-minute average heart rate of the measurement phase, in bpm; zero without
        /// heart-rate data.
        /// </summary>
        public double RestingHr { get; private set; }

        /// <summary>
        /// Average heart rate over the steady state.
        /// </summary>
        public double AvgHr { get; private set; }

        /// <summary>
        /// Heart-rate variability score (0 to 100) from the RR intervals of the measurement phase;
        /// zero without RR data.
        /// </summary>
        public double HRV { get; private set; }

        private void CalculateHeartRate(MeasurementDataSet measurements, TimeSpanRange measurementRange, TimeSpanRange steadyRange)
        {
            List<MeasurementDataPoint> hr = FindPoints(measurements, MeasurementType.HeartRate, measurementRange);
            this.HasHrData = hr.Any();
            if (this.HasHrData)
            {
                var windows = SlidingWindows(hr, RestingHrDuration);
                // A phase shorter than one minute falls back to its overall average.
                double restingHr = windows.Any() ? windows.Min(x => x.Mean) : Average(hr);
                this.RestingHr = Math.Round(restingHr, 1);
                this.AvgHr = Average(hr.Where(x => steadyRange.Includes(x.Time)).ToList());
            }

            List<MeasurementDataPoint> rr = FindPoints(measurements, MeasurementType.HeartRRInterval, measurementRange);
            this.HRV = HeartRateVariabilityCalculator.Calculate(rr);
        }

        #endregion

        #region Body

        /// <summary>
        /// Predicted resting energy expenditure in kcal/day (Mifflin-St Jeor); zero when weight or
        /// height is missing.
        /// </summary>
        public double ReePredicted { get; private set; }

        /// <summary>
        /// Measured over predicted REE: 1.1 means a metabolism 10% faster than people of the same
        /// sex, age, weight and height. Zero when either value is missing.
        /// </summary>
        public double ReeVsPopulation { get; private set; }

        /// <summary>
        /// Body mass index in kg/m², one decimal; zero when weight or height is missing.
        /// </summary>
        public double Bmi { get; private set; }

        /// <summary>
        /// Null when there is no BMI.
        /// </summary>
        public BmiScale BmiScale { get; private set; }

        private void CalculateBody()
        {
            double weight = this.athlete.WeightKilograms;
            double height = this.athlete.HeightCentimeters;
            if (weight <= 0 || height <= 0)
            {
                return;
            }

            // Mifflin-St Jeor: 10 × kg + 6.25 × cm - 5 × age, plus 5 for men and minus 161 for women.
            double sexOffset = this.athlete.Sex == AthleteSex.Male ? 5.0 : -161.0;
            double predicted = 10.0 * weight + 6.25 * height - 5.0 * this.athlete.Age + sexOffset;
            this.ReePredicted = Math.Max(0, Math.Round(predicted));

            if (this.ReePredicted > 0 && this.Ree > 0)
            {
                this.ReeVsPopulation = Math.Round(this.Ree / this.ReePredicted, 3);
            }

            double heightMeters = height / 100.0;
            this.Bmi = Math.Round(weight / (heightMeters * heightMeters), 1);
            this.BmiScale = new BmiScale(this.Bmi);
        }

        #endregion

        #region Energy balance

        public RmrActivityLevels ActivityLevelEnum { get; }

        public RmrWeightLossGoals WeightLossGoalEnum { get; }

        /// <summary>
        /// Activity energy expenditure in kcal/day: the activity level's share of REE.
        /// </summary>
        public double Aee { get; private set; }

        /// <summary>
        /// Total daily energy expenditure in kcal/day: REE plus activity.
        /// </summary>
        public double Tdee { get; private set; }

        /// <summary>
        /// Weekly weight loss asked for, in the athlete's weight unit; zero when maintaining.
        /// </summary>
        public WeightValue WeightLossGoal { get; private set; }

        /// <summary>
        /// Daily deficit in kcal that the weekly loss needs.
        /// </summary>
        public double WeightLossCaloricDeficit { get; private set; }

        /// <summary>
        /// Daily intake in kcal that meets the goal: total daily energy less the deficit.
        /// </summary>
        public double WeightLossGoalCalories { get; private set; }

        public WeightValue GoalWeight { get; private set; }

        /// <summary>
        /// Whole weeks, rounded up, to lose the difference between current and goal weight at the
        /// weekly goal; zero when maintaining or already at or below the goal.
        /// </summary>
        public int WeeksToReachGoalWeight { get; private set; }

        private void CalculateEnergyBalance(RestingTestPlan plan)
        {
            this.Aee = Math.Round(this.Ree * ActivityFactor(this.ActivityLevelEnum));
            this.Tdee = this.Ree + this.Aee;

            WeightValue currentWeight = this.athlete.Weight;
            this.WeightLossGoal = new WeightValue(WeeklyLoss(this.WeightLossGoalEnum), currentWeight.Unit);
            this.WeightLossCaloricDeficit = Math.Round(this.WeightLossGoal.AsKilograms * KcalPerKilogram / DaysPerWeek, 1);
            this.WeightLossGoalCalories = Math.Max(0, Math.Round(this.Tdee - this.WeightLossCaloricDeficit));

            // The plan stores the goal in the athlete's weight unit; an unset goal is the current
            // weight.
            double goal = plan?.RmrGoalWeight ?? 0;
            this.GoalWeight = new WeightValue(goal > 0 ? goal : currentWeight.Value, currentWeight.Unit);

            double toLose = currentWeight.AsKilograms - this.GoalWeight.AsKilograms;
            double weeklyLoss = this.WeightLossGoal.AsKilograms;
            if (weeklyLoss > 0 && toLose > 0)
            {
                this.WeeksToReachGoalWeight = (int)Math.Ceiling(toLose / weeklyLoss);
            }
        }

        /// <summary>
        /// Activity as a share of REE, the percentages the report's technical details list.
        /// </summary>
        private static double ActivityFactor(RmrActivityLevels level)
        {
            switch (level)
            {
                case RmrActivityLevels.Sedentary: return 0.20;
                case RmrActivityLevels.Light: return 0.375;
                case RmrActivityLevels.Moderate: return 0.55;
                case RmrActivityLevels.Very: return 0.75;
                case RmrActivityLevels.Extra: return 0.90;
                default: return 0.20;
            }
        }

        /// <summary>
        /// The amounts the goal descriptions show.
        /// </summary>
        private static double WeeklyLoss(RmrWeightLossGoals goal)
        {
            switch (goal)
            {
                case RmrWeightLossGoals.Quarter: return 0.25;
                case RmrWeightLossGoals.Half: return 0.5;
                case RmrWeightLossGoals.One: return 1.0;
                case RmrWeightLossGoals.OneAndAHalf: return 1.5;
                case RmrWeightLossGoals.Two: return 2.0;
                default: return 0.0;
            }
        }

        #endregion

        #region Data selection

        /// <summary>
        /// The measurement phase as it ran; without one, everything after the planned settle-in;
        /// when that leaves nothing, the whole session.
        /// </summary>
        private static TimeSpanRange FindMeasurementRange(IMeasurementSession session, RestingTestPlan plan, ProtocolActualData protocolData)
        {
            ProtocolActualPhase phase = protocolData?.Phases
                .Where(x => x.PhaseType == ProtocolPhaseType.RestingMeasurement && x.Duration > TimeSpan.Zero)
                .OrderByDescending(x => x.Duration)
                .FirstOrDefault();
            if (phase != null)
            {
                return new TimeSpanRange(phase.StartTime, phase.StartTime + phase.Duration);
            }

            TimeSpan settleIn = TimeSpan.Zero;
            IProtocolPhase settleInPhase = plan?.Plan.FindPhase(ProtocolPhaseType.RestingSettleIn);
            if (settleInPhase != null && settleInPhase.HasSetting(ProtocolSettingType.RestingSettleInDuration))
            {
                settleIn = plan.SettleInTime;
            }

            var range = new TimeSpanRange(settleIn, session.ElapsedTime);
            return range.IsZero ? new TimeSpanRange(TimeSpan.Zero, TimeSpan.MaxValue) : range;
        }

        /// <summary>
        /// The five-minute window of VO2 with the lowest coefficient of variation; the whole range
        /// when the data covers less than five minutes.
        /// </summary>
        private static TimeSpanRange FindSteadyStateRange(List<MeasurementDataPoint> vo2, TimeSpanRange measurementRange)
        {
            var windows = SlidingWindows(vo2, SteadyStateDuration);
            if (!windows.Any())
            {
                return measurementRange;
            }

            var steadiest = windows.OrderBy(x => x.Cv).First();
            return new TimeSpanRange(steadiest.Start, steadiest.Start + SteadyStateDuration);
        }

        /// <summary>
        /// Mean and coefficient of variation of every window of the given length that starts at a
        /// point and ends within the data.
        /// </summary>
        private static List<(TimeSpan Start, double Mean, double Cv)> SlidingWindows(List<MeasurementDataPoint> points, TimeSpan length)
        {
            var result = new List<(TimeSpan Start, double Mean, double Cv)>();
            if (points.Count < 2)
            {
                return result;
            }

            TimeSpan lastTime = points[points.Count - 1].Time;
            int end = 0;
            double sum = 0;
            double sumSquares = 0;
            for (int start = 0; start < points.Count; start++)
            {
                TimeSpan windowEnd = points[start].Time + length;
                if (windowEnd > lastTime)
                {
                    break;
                }

                while (end < points.Count && points[end].Time <= windowEnd)
                {
                    sum += points[end].Value;
                    sumSquares += (double)points[end].Value * points[end].Value;
                    end++;
                }

                int count = end - start;
                if (count >= 2)
                {
                    double mean = sum / count;
                    double variance = Math.Max(0, sumSquares / count - mean * mean);
                    result.Add((points[start].Time, mean, mean > 0 ? Math.Sqrt(variance) / mean : double.MaxValue));
                }

                sum -= points[start].Value;
                sumSquares -= (double)points[start].Value * points[start].Value;
            }

            return result;
        }

        /// <summary>
        /// Real, positive points of the default-channel series inside the range, in time order.
        /// </summary>
        private static List<MeasurementDataPoint> FindPoints(MeasurementDataSet measurements, MeasurementType type, TimeSpanRange range)
        {
            IMeasurementData data = measurements?.FindMeasurementsData(type);
            if (data == null)
            {
                return new List<MeasurementDataPoint>();
            }

            return data
                .Where(x => x.IsReal && !float.IsNaN(x.Value) && x.Value > 0 && range.Includes(x.Time))
                .OrderBy(x => x.Time)
                .ToList();
        }

        private static double Average(List<MeasurementDataPoint> points)
        {
            return points.Count > 0 ? points.Average(x => (double)x.Value) : 0.0;
        }

        private static double ZeroIfNaN(double value)
        {
            return double.IsNaN(value) ? 0.0 : value;
        }

        #endregion
    }
}
