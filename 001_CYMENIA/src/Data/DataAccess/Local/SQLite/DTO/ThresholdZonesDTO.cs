/*
 * JSON-mapped settings for training-zone calculation: the calculation type, an edited flag, two
 * thresholds and a list of zones, with value equality.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using CYMENIA.Common.Data.TrainingZones;
using CYMENIA.Common.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO
{
    public class ThresholdZonesDTO : IEquatable<ThresholdZonesDTO>
    {
        [JsonProperty("type")]
        public TrainingZoneCalculationType CalculationType { get; set; }
         
        [JsonProperty("isEdited")]
        public Boolean IsEdited { get; set; }

        [JsonProperty("vt1")]
        public ThresholdDTO VT1 { get; set; }

        [JsonProperty("vt2")]
        public ThresholdDTO VT2 { get; set; }

        /// <summary>
        /// Zones is a public field, not a property, and starts as an empty list.
        /// </summary>
        [JsonProperty("zones")]
        public IEnumerable<TrainingZoneDTO> Zones = new List<TrainingZoneDTO>();

        /// <summary>
        /// CalculationType, IsEdited and both thresholds must match, and Zones must pass
        /// SafeSequenceEqual.
        /// </summary>
        public bool Equals(ThresholdZonesDTO other)
        {
             // VT1 and VT2 are compared with the default equality comparer, so either may be null
             // here.
             return CalculationType == other.CalculationType &&
                   IsEdited == other.IsEdited &&
                   EqualityComparer<ThresholdDTO>.Default.Equals(VT1, other.VT1) &&
                   EqualityComparer<ThresholdDTO>.Default.Equals(VT2, other.VT2) &&
                   Zones.SafeSequenceEqual(other.Zones);
        }

        public override bool Equals(Object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true; // same reference?
            // An exact runtime type match is required, so a derived instance never equals a base
            // instance.
            if (obj.GetType() != this.GetType()) return false;

            return Equals(obj as ThresholdZonesDTO);
        }

        /// <summary>
        /// Only VT1 and VT2 feed the hash. Objects that are equal still hash the same, but objects
        /// that differ only in type, flag or zones share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return System.HashCode.Combine<ThresholdDTO, ThresholdDTO>(VT1, VT2);
        }
    }
}
