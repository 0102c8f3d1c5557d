/*
 * A JSON record of one threshold point: a time, an integer x index and several measured values.
 * Equality compares XIndex with == and every double through MathUtil.DoubleEquals, and the object
 * overload adds null, reference and exact-type checks.
 */
using System;
using Newtonsoft.Json;
using CYMENIA.Common.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO {
    public class ThresholdDTO : IEquatable<ThresholdDTO> {
        /// <summary>
        /// Time in seconds
        /// </summary>
        [JsonProperty("timeInSeconds")]
        public double TimeInSeconds { get; set; }

        [JsonProperty("xIndex")]
        public int XIndex { get; set; }

        [JsonProperty("heartRateValue")]
        public double HeartRateValue { get; set; }

        [JsonProperty("vo2Value")]
        public double VO2Value { get; set; }

        [JsonProperty("intensityValue")]
        public double IntensityValue { get; set; }

        [JsonProperty("calorieValue")]
        public double CalorieValue { get; set; }

        [JsonProperty("vco2Value")]
        public double VCO2Value { get; set; }

        /// <summary>
        /// other must not be null. VCO2Value is compared here but is not part of GetHashCode, so
        /// the hash is built from six of the seven compared members.
        /// </summary>
        public bool Equals(ThresholdDTO other) {
            return MathUtil.DoubleEquals(TimeInSeconds, other.TimeInSeconds) &&
                   XIndex == other.XIndex &&
                   MathUtil.DoubleEquals(HeartRateValue, other.HeartRateValue) &&
                   MathUtil.DoubleEquals(VO2Value, other.VO2Value) &&
                   MathUtil.DoubleEquals(VCO2Value, other.VCO2Value) &&
                   MathUtil.DoubleEquals(IntensityValue, other.IntensityValue) &&
                   MathUtil.DoubleEquals(CalorieValue, other.CalorieValue);
        }

        /// <summary>
        /// The exact-type check means a derived instance never equals a base one, even when all of
        /// its fields match.
        /// </summary>
        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals(obj as ThresholdDTO);
        }

        public override int GetHashCode() {
            return System.HashCode.Combine(TimeInSeconds, XIndex, HeartRateValue, VO2Value, IntensityValue, CalorieValue);
        }
    }
}
