using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Translation;

namespace CYMENIA.Common.Analysis.Studies.Rmr
{
    /// <summary>
    /// Display strings for RmrMetrics, shared by the PDF page, the review cells and the athlete
    /// summary. A value that is missing (zero) shows as an empty string.
    /// </summary>
    public class RmrMetricsFormatter
    {
        private readonly RmrMetrics metrics;

        public RmrMetricsFormatter(RmrMetrics metrics)
        {
            this.metrics = metrics;
        }

        /// <summary>
        /// Whole kilocalories per day.
        /// </summary>
        public string ReeString => Format(metrics.Ree, "0");

        public string TdeeString => Format(metrics.Tdee, "0");

        public string AeeString => Format(metrics.Aee, "0");

        /// <summary>
        /// The percentage above or below the population, signed: 1.1 gives "+10", 0.9 gives "-10"
        /// and 1.0 gives "0".
        /// </summary>
        public string ReeVsPopulationString => IsZero(metrics.ReeVsPopulation) ? string.Empty : Math.Round((metrics.ReeVsPopulation - 1.0) * 100.0).ToString("+0;-0;0");

        public string HRVString => Format(metrics.HRV, MeasurementType.HeartRateVariability.ValueFormat());

        public string BmiString => Format(metrics.Bmi, "0.0");

        /// <summary>
        /// Rounded to whole beats; empty without heart-rate data.
        /// </summary>
        public string RestingHrString => metrics.HasHrData ? Format(Math.Round(metrics.RestingHr), "0") : string.Empty;

        /// <summary>
        /// The resting heart-rate band of the report's scale: under 50 ideal, 50 to 80 normal, above
        /// 80 fast; empty without heart-rate data.
        /// </summary>
        public string RestingHrCategory
        {
            get
            {
                if (!metrics.HasHrData || IsZero(metrics.RestingHr))
                {
                    return string.Empty;
                }

                var id = metrics.RestingHr <= 50 ? TranslationID.Report_RMR_YourRestingHeartRate_Ideal
                    : metrics.RestingHr <= 80 ? TranslationID.Report_RMR_YourRestingHeartRate_Normal
                    : TranslationID.Report_RMR_YourRestingHeartRate_Fast;
                return new TranslatedText(id).ToString();
            }
        }

        public string AvgRerString => Format(metrics.AvgRer, MeasurementType.RespiratoryExchangeRatio.ValueFormat());

        public string AvgVo2KgString => Format(metrics.AvgVo2Kg, MeasurementType.OxygenConsumptionByWeight.ValueFormat());

        public string AvgVco2KgString => Format(metrics.AvgVco2Kg, MeasurementType.CarbonDioxideProductionByWeight.ValueFormat());

        public string AvgVeString => Format(metrics.AvgVe, MeasurementType.Ventilation.ValueFormat());

        public string AvgTvString => Format(metrics.AvgTv, MeasurementType.TidalVolume.ValueFormat());

        public string AvgRfString => Format(metrics.AvgRf, MeasurementType.RespiratoryFrequency.ValueFormat());

        public string AvgFeO2String => Format(metrics.AvgFeO2, MeasurementType.FractionOfExpiredOxygen.ValueFormat());

        public string AvgFeCO2String => Format(metrics.AvgFeCO2, MeasurementType.FractionOfExpiredCO2.ValueFormat());

        public string AvgHrString => Format(metrics.AvgHr, MeasurementType.HeartRate.ValueFormat());

        private static string Format(double value, string format)
        {
            return IsZero(value) || double.IsNaN(value) ? string.Empty : value.ToString(format);
        }

        private static bool IsZero(double value)
        {
            return Math.Abs(value) < double.Epsilon;
        }
    }
}
