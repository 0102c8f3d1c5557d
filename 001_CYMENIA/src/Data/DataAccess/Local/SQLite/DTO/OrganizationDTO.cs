/*
 * Stores an organization row with a name, a primary image string and a report-image flag on top of
 * the EntityDTO fields. CreateCachedInstance builds a CacheOrganizationDTO copy from it.
 */
using System;
using CYMENIA.Common.Util;
using SQLite;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO
{
    internal class OrganizationDTO : EntityDTO, IEquatable<OrganizationDTO>
    {
        public string Name { get; set; }

        public string PrimaryImage { get; set; }

        public bool ReplaceReportImage { get; set; }

        public OrganizationDTO() : base()
        {
        }

        /// <summary>
        /// Copies the three properties declared here; EntityDTO's constructor copies the rest.
        /// </summary>
        public OrganizationDTO(OrganizationDTO value) : base(value)
        {
            Name = value.Name;
            PrimaryImage = value.PrimaryImage;
            ReplaceReportImage = value.ReplaceReportImage;
        }

        public bool Equals(OrganizationDTO other)
        {
            // base.Equals rejects null and other runtime types before these fields are read.
            if (!base.Equals(other)) return false;

            return string.Equals(Name, other.Name) && string.Equals(PrimaryImage, other.PrimaryImage) && ReplaceReportImage == other.ReplaceReportImage;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals(obj as OrganizationDTO);
        }

        public override int GetHashCode()
        {
            // Combines Id through base with Name, both part of Equals.
            return HashCode.Combine(base.GetHashCode(), Name);
        }

        public override object CreateCachedInstance()
        {
            return new CacheOrganizationDTO(this);
        }
    }

    internal class CacheOrganizationDTO : OrganizationDTO
    {
        public CacheOrganizationDTO() : base()
        {
        }

        /// <summary>
        /// Resets VTS and PrimaryVTS to 0 and ModifiedFields to empty; the name, image and flag
        /// keep their source values.
        /// </summary>
        public CacheOrganizationDTO(OrganizationDTO value) : base(value)
        {
            VTS = 0;
            PrimaryVTS = 0;
            ModifiedFields = "";
            Name = value.Name;
            PrimaryImage = value.PrimaryImage;
        }
    }
}
