/*
 * Wraps threshold zones in a JSON envelope whose Format is LastestVersion, "1", on new instances,
 * with value equality over Format and Data.
 */
using System;
using Newtonsoft.Json;
using CYMENIA.Common.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO.ThresholdZonesBlob {
    static class ThresholdDataBlobFormats
    {
        public static readonly string LastestVersion = "1";
    }
    class ThresholdDataBlobDTO : IEquatable<ThresholdDataBlobDTO>
    {
        [JsonProperty("format")]
        public string Format = ThresholdDataBlobFormats.LastestVersion;

        [JsonProperty("data")] 
        public ThresholdZonesDTO Data;

        /// <summary>
        /// Data goes through the static object.Equals, so two null Data values match; otherwise
        /// ThresholdZonesDTO's own Equals decides.
        /// </summary>
        public bool Equals(ThresholdDataBlobDTO other) {
            return string.Equals(Format, other.Format) && Equals(Data, other.Data);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals(obj as ThresholdDataBlobDTO);
        }

        public override int GetHashCode() {
            return System.HashCode.Combine(Format, Data);
        }
    }
}
