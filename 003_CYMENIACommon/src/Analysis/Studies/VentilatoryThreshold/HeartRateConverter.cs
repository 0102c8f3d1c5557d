/*
 * Fits straight lines over time to heart rate, VO2 and, when given, intensity and VCO2 samples
 * from the window between warm-up end and cool-down start, then answers queries from time to each
 * value, or from heart rate back to time and on to the others. Heart rate is the bridge:
 * HrToTimeInSeconds solves the heart-rate line for time, and every HR-based method feeds that time
 * into the time-based ones. Time inputs are limited to the test window and model outputs are
 * floored at zero. A fit that throws leaves its model null, and the matching time query then
 * returns 0.
 */
using System;
using System.Linq;
using CYMENIA.Common.Util;

using CYMENIA.Common.Data;
using CYMENIA.Common.Analysis.Studies.Calories;

namespace CYMENIA.Common.Analysis.Studies.VentilatoryThreshold
{
    public class HeartRateConverter
    {
        private readonly VentilatoryDataSeries _hr;
        private readonly VentilatoryDataSeries _vo2;
        private readonly VentilatoryDataSeries _vco2;
        private readonly VentilatoryDataSeries _intensity;

        /// <summary>
        /// Lines fitted over time in seconds; each stays null when its fit threw or its optional
        /// series was not given.
        /// </summary>
        private readonly Func<double, double> _hrLinearModel;
        private readonly Func<double, double> _vo2LinearModel;
        private readonly Func<double, double> _vco2LinearModel;
        private readonly Func<double, double> _intensityLinearModel;

        /// <summary>
        /// Coefficients of the same heart-rate fit as _hrLinearModel, kept so HrToTimeInSeconds can
        /// solve the line for time; both stay 0 when the fit throws.
        /// </summary>
        private readonly double hr_intercept;
        private readonly double hr_slope;
        /// <summary>
        /// Test window bounds in seconds, used to limit every time before a model is evaluated.
        /// </summary>
        private readonly double _time_start;
        private readonly double _time_end;

        public HeartRateConverter(double warmUpEnd, double coolDownStart, IMeasurementData hr, IMeasurementData vo2, IMeasurementData intensity = null, IMeasurementData vco2 = null)
        {
            _hr = new VentilatoryDataSeries(hr, warmUpEnd, coolDownStart);
            _vo2 = new VentilatoryDataSeries(vo2, warmUpEnd, coolDownStart);

            _time_start = warmUpEnd;
            _time_end = coolDownStart;

            // Each fit has its own try so a failing series does not stop the others from being
            // fitted.
            try
            {
                (hr_intercept, hr_slope) = MathNet.Numerics.Fit.Line(_hr.X.ToArray(), _hr.Y.ToArray());
                _hrLinearModel = MathNet.Numerics.Fit.LineFunc(_hr.X.ToArray(), _hr.Y.ToArray());
            }
            catch (Exception)
            { }

            try
            {
                _vo2LinearModel = MathNet.Numerics.Fit.LineFunc(_vo2.X.ToArray(), _vo2.Y.ToArray());
            }
            catch (Exception)
            { }

            if (intensity != null)
            {
                // The series is built inside the try, so a failure while building it also leaves
                // _intensity and its model null.
                try
                {
                    _intensity = new VentilatoryDataSeries(intensity, warmUpEnd, coolDownStart);
                    _intensityLinearModel = MathNet.Numerics.Fit.LineFunc(_intensity.X.ToArray(), _intensity.Y.ToArray());
                }
                catch(Exception)
                { }
            }

            if (vco2 != null)
            {
                try
                {
                    _vco2 = new VentilatoryDataSeries(vco2, warmUpEnd, coolDownStart);
                    _vco2LinearModel = MathNet.Numerics.Fit.LineFunc(_vco2.X.ToArray(), _vco2.Y.ToArray());
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Goes from heart rate to time, then to VO2 and VCO2, and passes both to
        /// CaloriesConverter; without a VCO2 series the VCO2 passed is 0.
        /// </summary>
        public double HrToCalories(double bpm)
        {
            var vo2 = HrToVO2(bpm);
            var vco2 = HrToVCO2(bpm);
            return CaloriesConverter.Vo2ToCalories(vo2, vco2);
        }

        public double HrToTimeInSeconds(double bpm)
        {
            // Solves hr = intercept + slope * t for t. Example: intercept 80, slope 0.1 bpm/s and
            // 140 bpm give (140 - 80) / 0.1 = 600 s, which is then limited to the test window.
            var timePred = (bpm - hr_intercept) / hr_slope;
            return MathUtil.Clamp(_time_start, timePred, _time_end);
        }

        public double HrToIntensity(double bpm)
        {
            double time = HrToTimeInSeconds(bpm);
            return TimeToIntensity(time);
        }

        public double TimeToIntensity(TimeSpan time)
        {
            return TimeToIntensity(time.TotalSeconds);
        }

        /// <summary>
        /// Limiting the time first keeps the line from being evaluated beyond the test; a negative
        /// line value is returned as 0.
        /// </summary>
        public double TimeToIntensity(double timeInSeconds)
        {
            // A missing model yields 0 instead of an exception; TimeToHR, TimeToVO2 and TimeToVCO2
            // follow the same rule.
            if (_intensityLinearModel == null)
            {
                return 0;
            }
            return Math.Max(0, _intensityLinearModel(MathUtil.Clamp(_time_start, timeInSeconds, _time_end)));
        }

        public double TimeToHR(TimeSpan time)
        {
            return TimeToHR(time.TotalSeconds);
        }

        public double TimeToHR(double timeInSeconds)
        {
            if(_hrLinearModel == null)
            {
                return 0;
            }
            return Math.Max(0, _hrLinearModel(MathUtil.Clamp(_time_start, timeInSeconds, _time_end)));
        }

        public double TimeToVO2(TimeSpan time)
        {
            return TimeToVO2(time.TotalSeconds);
        }

        public double TimeToVO2(double timeInSeconds)
        {
            if (_vo2LinearModel == null)
            {
                return 0;
            }
            return Math.Max(0, _vo2LinearModel(MathUtil.Clamp(_time_start, timeInSeconds, _time_end)));
        }

        public double TimeToVCO2(TimeSpan time)
        {
            return TimeToVCO2(time.TotalSeconds);
        }

        public double TimeToVCO2(double timeInSeconds)
        {
            if (_vco2LinearModel == null)
            {
                return 0;
            }
            return Math.Max(0, _vco2LinearModel(MathUtil.Clamp(_time_start, timeInSeconds, _time_end)));
        }

        public double HrToVO2(double bpm)
        {
            double time = HrToTimeInSeconds(bpm);
            return TimeToVO2(time);
        }

        public double HrToVCO2(double bpm)
        {
            double time = HrToTimeInSeconds(bpm);
            return TimeToVCO2(time);
        }

        /// <summary>
        /// Every value comes from the fitted lines at that time, so absent intensity or VCO2 series
        /// give 0 for those fields.
        /// </summary>
        public Data.Threshold ThresoldAtTime(TimeSpan time)
        {
            return new Data.Threshold(time, TimeToHR(time), TimeToVO2(time), TimeToIntensity(time), TimeToVCO2(time));
        }

        /// <summary>
        /// Unlike ThresoldAtTime, this keeps the given bpm rather than the fitted heart rate, and
        /// the time is the window-limited solution of the heart-rate line.
        /// </summary>
        public Data.Threshold ThresoldAtHeartRate(double bpm)
        {
            var time = HrToTimeInSeconds(bpm);
            return new Data.Threshold(time, bpm, TimeToVO2(time), TimeToIntensity(time), TimeToVCO2(time));
        }
    }
}
