/*
 * Holds a test's maximal values (VO2, heart rate, intensity, ventilation, tidal volume and
 * respiration rate) together with a flag for manual edits. Each Update method replaces one value
 * only when the new number differs, rounds it to two decimals, keeps the identifier and reports
 * whether it changed. Every value other than VO2 takes its time from the current VO2, so UpdateVo2
 * must come first when the time moves.
 */
using System;
using CYMENIA.Common.Analysis;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data.MaximalMetrics
{
    public class MaximalMetricsContainer
    {
        public MaximalMetricsContainer(
            bool isEdited,
            AnalysisMeasurementValue vo2,
            AnalysisMeasurementValue hr,
            AnalysisMeasurementValue intensity,
            AnalysisMeasurementValue ve,
            AnalysisMeasurementValue tv,
            AnalysisMeasurementValue rf)
        {
            IsEdited = isEdited;
            Vo2 = vo2;
            Hr = hr;
            Intensity = intensity;
            Ve = ve;
            Tv = tv;
            Rf = rf;
        }

        /// <summary>
        /// Determines whether the maximal values have been edited from thier source values
        /// </summary>
        public bool IsEdited { get; private set; }

        /// <summary>
        /// Maximal VO2 total
        /// </summary>
        public AnalysisMeasurementValue Vo2 { get; private set; }

        /// <summary>
        /// Maximal heart rate
        /// </summary>
        public AnalysisMeasurementValue Hr { get; private set; }

        /// <summary>
        /// Maximal power or speed intensity
        /// </summary>
        public AnalysisMeasurementValue Intensity { get; private set; }

        /// <summary>
        /// Maximal ventilation
        /// </summary>
        public AnalysisMeasurementValue Ve { get; private set; }

        /// <summary>
        /// Maximal tidal volume
        /// </summary>
        public AnalysisMeasurementValue Tv { get; private set; }

        /// <summary>
        /// Maximal respiration rate
        /// </summary>
        public AnalysisMeasurementValue Rf { get; private set; }

        public bool UpdateVo2(double value, TimeSpan? time, bool markEdited = true)
        {
            // When the new value matches the stored one per MathUtil.DoubleEquals, nothing changes
            // and false is returned, so a new time passed with an unchanged value is dropped.
            if (!MathUtil.DoubleEquals(this.Vo2.Value, value))
            {
                // A null time keeps the existing VO2 time, and the value is rounded to two
                // decimals, e.g. 42.367 is stored as 42.37.
                this.Vo2 = new AnalysisMeasurementValue(
                    this.Vo2.Identifier,
                    this.Vo2.Units,
                    time: time.HasValue ? time.GetValueOrDefault() : this.Vo2.Time,
                    value: Math.Round(value, 2));
                // Once true, IsEdited stays true; passing markEdited as false keeps the current
                // flag rather than clearing it.
                this.IsEdited = markEdited || this.IsEdited;
                return true;
            }

            return false;
        }

        public bool UpdateHr(double value, bool markEdited = true)
        {
            if (!MathUtil.DoubleEquals(this.Hr.Value, value))
            {
                // Heart rate takes the current VO2 time rather than a time of its own, and its
                // units are never replaced.
                this.Hr = new AnalysisMeasurementValue(
                    this.Hr.Identifier,
                    this.Hr.Units,
                    time: this.Vo2.Time,
                    value: Math.Round(value, 2));

                this.IsEdited = markEdited || this.IsEdited;
                return true;
            }

            return false;
        }

        public bool UpdateIntensity(double value, MeasurementUnit? units = null, bool markEdited = true)
        {
            if (!MathUtil.DoubleEquals(this.Intensity.Value, value))
            {
                // A null units argument keeps the existing units. A supplied one replaces them,
                // while the number is stored as given, rounded but not converted.
                this.Intensity = new AnalysisMeasurementValue(
                    this.Intensity.Identifier,
                    units.HasValue ? units.GetValueOrDefault() : this.Intensity.Units,
                    time: this.Vo2.Time,
                    value: Math.Round(value, 2));
                this.IsEdited = markEdited || this.IsEdited;
                return true;
            }

            return false;
        }


        public bool UpdateVe(double value, MeasurementUnit? units = null, bool markEdited = true)
        {
            if (!MathUtil.DoubleEquals(this.Ve.Value, value))
            {
                // Follows the same pattern as UpdateIntensity: it changes only on a differing
                // value, takes the VO2 time, optionally replaces the units and rounds to two
                // decimals.
                this.Ve = new AnalysisMeasurementValue(
                    this.Ve.Identifier,
                    units.HasValue ? units.GetValueOrDefault() : this.Ve.Units,
                    time: this.Vo2.Time,
                    value: Math.Round(value, 2));

                this.IsEdited = markEdited || this.IsEdited;
                return true;
            }

            return false;
        }

        public bool UpdateTv(double value, MeasurementUnit? units = null, bool markEdited = true)
        {
            if (!MathUtil.DoubleEquals(this.Tv.Value, value))
            {
                this.Tv = new AnalysisMeasurementValue(
                    this.Tv.Identifier,
                    units.HasValue ? units.GetValueOrDefault() : this.Tv.Units,
                    time: this.Vo2.Time,
                    value: Math.Round(value, 2));
                this.IsEdited = markEdited || this.IsEdited;
                return true;
            }

            return false;
        }

        public bool UpdateRf(double value, MeasurementUnit? units = null, bool markEdited = true)
        {
            if (!MathUtil.DoubleEquals(this.Rf.Value, value))
            {
                // Like the other non-VO2 updates, the time is read from Vo2 at call time, so
                // calling UpdateVo2 with a new time afterwards leaves this value on the old time.
                this.Rf = new AnalysisMeasurementValue(
                    this.Rf.Identifier,
                    units.HasValue ? units.GetValueOrDefault() : this.Rf.Units,
                    time: this.Vo2.Time,
                    value: Math.Round(value, 2));
                this.IsEdited = markEdited || this.IsEdited;
                return true;
            }

            return false;
        }

        public MaximalMetricsContainer Clone()
        {
            // AnalysisMeasurementValue is a struct, so the clone holds its own copies of each
            // value, and updating either container through its Update methods leaves the other
            // untouched.
            return new MaximalMetricsContainer(
                this.IsEdited,
                this.Vo2,
                this.Hr,
                this.Intensity,
                this.Ve,
                this.Tv,
                this.Rf
            );
        }
    }

    public static class MaximalMetricsContainerHelper
    {
        /// <summary>
        /// Compares the edited flag and every value, so a container equals its Clone.
        /// </summary>
        public static bool Equals(MaximalMetricsContainer a, MaximalMetricsContainer b)
        {
            // Two nulls count as equal, and the same reference returns before any field is read.
            if (a is null && b is null)
            {
                return true;
            }

            if (object.ReferenceEquals(a, b))
            {
                return true;
            }

            // A single null gives false. Values compare with the struct's default field-by-field
            // Equals, so identifier, units, time and the exact double must all match, with none of
            // the tolerance used in the Update methods.
            return a != null && b != null &&
                   a.IsEdited == b.IsEdited &&
                   a.Vo2.Equals(b.Vo2) && a.Hr.Equals(b.Hr) && a.Intensity.Equals(b.Intensity) &&
                   a.Ve.Equals(b.Ve) && a.Tv.Equals(b.Tv) && a.Rf.Equals(b.Rf);
        }
    }
}
