/*
 * Wraps maximal metrics in a JSON envelope whose Format is LastestVersion, "1", on new instances,
 * with value equality over Format and Data.
 */
using System;
using Newtonsoft.Json;
using CYMENIA.Common.Util;


namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO.MaximalBlob {
    static class MaximalDataBlobFormats
    {
        public static readonly string LastestVersion = "1";
    }
    class MaximalDataBlobDTO : IEquatable<MaximalDataBlobDTO>
    {
        [JsonProperty("format")]
        public string Format = MaximalDataBlobFormats.LastestVersion;

        [JsonProperty("data")] 
        public MaximalMetricsDTO Data;

        /// <summary>
        /// The static object.Equals treats two null Data values as equal and otherwise defers to
        /// MaximalMetricsDTO's Equals override.
        /// </summary>
        public bool Equals(MaximalDataBlobDTO other) {
            return string.Equals(Format, other.Format) && Equals(Data, other.Data);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact-type check means a derived instance never equals a base one with the same
            // fields.
            if (obj.GetType() != this.GetType()) return false;
            return Equals(obj as MaximalDataBlobDTO);
        }

        public override int GetHashCode() {
            return System.HashCode.Combine(Format, Data);
        }
    }
}
