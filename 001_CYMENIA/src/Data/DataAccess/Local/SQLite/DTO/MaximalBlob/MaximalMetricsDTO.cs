/*
 * A JSON record of maximal metric values, serialized by Newtonsoft under the keys given. Equality
 * compares IsEdited and IntensityUnit exactly and each double with MathUtil.DoubleEquals, and the
 * object overload routes through the typed one.
 */
using System;
using Newtonsoft.Json;
using CYMENIA.Common.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO.MaximalBlob {
    public class MaximalMetricsDTO: IEquatable<MaximalMetricsDTO> {
        [JsonProperty("isEdited")]
        public bool IsEdited { get; set; }

        /// <summary>
        /// Time in seconds
        /// </summary>
        [JsonProperty("timeInSeconds")]
        public double TimeInSeconds { get; set; }
        [JsonProperty("hrValue")]
        public double HeartRateValue { get; set; }
        [JsonProperty("vo2Value")]
        public double VO2Value { get; set; }
        [JsonProperty("intensityValue")]
        public double IntensityValue { get; set; }
        /// <summary>
        /// IntensityUnit is a public field while its neighbours are properties; Newtonsoft
        /// serializes both, so it still round-trips under intensityUnit.
        /// </summary>
        [JsonProperty("intensityUnit")]
        public string IntensityUnit;
        [JsonProperty("veValue")]
        public double VeValue { get; set; }
        [JsonProperty("tvValue")]
        public double TvValue { get; set; }
        [JsonProperty("rfValue")]
        public double RfValue { get; set; }

        /// <summary>
        /// other must not be null, because its members are read without a check.
        /// </summary>
        public bool Equals(MaximalMetricsDTO other) {
            return IsEdited == other.IsEdited &&
                   string.Equals(IntensityUnit, other.IntensityUnit) &&
                   MathUtil.DoubleEquals(TimeInSeconds, other.TimeInSeconds) &&
                   MathUtil.DoubleEquals(HeartRateValue, other.HeartRateValue) &&
                   MathUtil.DoubleEquals(VO2Value, other.VO2Value) &&
                   MathUtil.DoubleEquals(IntensityValue, other.IntensityValue) &&
                   MathUtil.DoubleEquals(VeValue, other.VeValue) &&
                   MathUtil.DoubleEquals(TvValue, other.TvValue) &&
                   MathUtil.DoubleEquals(RfValue, other.RfValue);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals(obj as MaximalMetricsDTO);
        }

        /// <summary>
        /// The hash mixes only the seven doubles and leaves out IsEdited and IntensityUnit, so
        /// objects that differ only in those share a hash but still compare unequal.
        /// </summary>
        public override int GetHashCode() {
            return System.HashCode.Combine(TimeInSeconds, HeartRateValue, VO2Value, IntensityValue, VeValue, TvValue, RfValue);
        }
    }
}
