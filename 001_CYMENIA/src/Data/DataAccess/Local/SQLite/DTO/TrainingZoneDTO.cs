/*
 * A JSON record of one training zone, with equality over all seven of its properties: Type and
 * IntensityUnit are compared exactly and every double is compared with MathUtil.DoubleEquals.
 */
using System;
using Newtonsoft.Json;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO {
    public class TrainingZoneDTO : IEquatable<TrainingZoneDTO> {
        /// <summary>
        /// Specifies the zone type: a TrainingZoneTypes name such as "VeryLight" or "Vigorous".
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("bpm")]
        public double BPM { get; set; }

        [JsonProperty("vo2")]
        public double VO2 { get; set; }

        [JsonProperty("intensity")]
        public double Intensity { get; set; }

        [JsonProperty("calories")]
        public double Calories { get; set; }

        /// <summary>
        /// Compared through the static object.Equals, so two instances with the same unit value
        /// count as equal.
        /// </summary>
        [JsonProperty("intensityUnit")]
        public MeasurementUnit IntensityUnit { get; set; }

        [JsonProperty("vco2")]
        public double VCO2 { get; set; }

        /// <summary>
        /// other must not be null, because its properties are read without a check.
        /// </summary>
        public bool Equals(TrainingZoneDTO other) {
            return string.Equals(Type, other.Type) &&
                   MathUtil.DoubleEquals(BPM, other.BPM) &&
                   MathUtil.DoubleEquals(VO2, other.VO2) &&
                   MathUtil.DoubleEquals(VCO2, other.VCO2) &&
                   MathUtil.DoubleEquals(Intensity, other.Intensity) && MathUtil.DoubleEquals(Calories, other.Calories) &&
                   Equals(IntensityUnit, other.IntensityUnit);
        }

        /// <summary>
        /// The exact-type check means a derived instance never equals a base one, even when all of
        /// its properties match.
        /// </summary>
        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals(obj as TrainingZoneDTO);
        }

        /// <summary>
        /// Type is compared in Equals but left out of the hash, so zones that differ only in type
        /// share a hash yet stay unequal.
        /// </summary>
        public override int GetHashCode() {
            return System.HashCode.Combine(BPM, VO2, VCO2, Intensity, Calories, IntensityUnit);
        }
    }
}
