/*
 * Stores a session's data row, tied to an organization and an athlete, with its elapsed time and a
 * string DataBlob, on top of the EntityDTO fields. The copy constructor and Equals cover these
 * properties, and CreateCachedInstance returns a CacheSessionDataDTO copy.
 */
using System;
using CYMENIA.Common.Util;
using SQLite;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO
{
    internal class SessionDataDTO : EntityDTO, IEquatable<SessionDataDTO>
    {
        public string OrganizationId { get; set; }

        public string AthleteId { get; set; }

        public TimeSpan ElapsedTime { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// Starts as an empty string instead of null, so a new row always has a non-null blob.
        /// </summary>
        public string DataBlob { get; set; } = string.Empty;

        public SessionDataDTO() : base()
        {
        }

        public SessionDataDTO(SessionDataDTO value) : base(value)
        {
            OrganizationId = value.OrganizationId;
            AthleteId = value.AthleteId;
            ElapsedTime = value.ElapsedTime;
            DataBlob = value.DataBlob;
        }

        public bool Equals(SessionDataDTO other)
        {
            if (!base.Equals(other)) return false;

            return
                string.Equals(OrganizationId, other.OrganizationId) &&
                string.Equals(AthleteId, other.AthleteId) &&
                string.Equals(DataBlob, other.DataBlob) &&
                ElapsedTime == other.ElapsedTime;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals(obj as SessionDataDTO);
        }

        public override int GetHashCode()
        {
            // DataBlob is hashed in full, so the cost of hashing grows with the blob's length;
            // ElapsedTime is compared in Equals but left out of the hash.
            return HashCode.Combine(base.GetHashCode(), OrganizationId, AthleteId, DataBlob);
        }

        public override object CreateCachedInstance()
        {
            return new CacheSessionDataDTO(this);
        }
    }

    internal class CacheSessionDataDTO : SessionDataDTO
    {
        public CacheSessionDataDTO() : base()
        {
        }

        /// <summary>
        /// After the full copy, VTS and PrimaryVTS drop to 0 and ModifiedFields to empty.
        /// </summary>
        public CacheSessionDataDTO(SessionDataDTO value) : base(value)
        {
            VTS = 0;
            PrimaryVTS = 0;
            ModifiedFields = "";
            OrganizationId = value.OrganizationId;
            AthleteId = value.AthleteId;
            ElapsedTime = value.ElapsedTime;
            DataBlob = value.DataBlob;
        }
    }
}
