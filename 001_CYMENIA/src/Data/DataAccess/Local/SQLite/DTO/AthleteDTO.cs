/*
 * Holds an athlete row for the SQLite store on top of the shared EntityDTO fields, keeping sex and
 * units as enum names in strings. The copy constructor feeds CreateCachedInstance, which wraps the
 * row in CacheAthleteDTO with VTS, PrimaryVTS and ModifiedFields cleared; equality covers every
 * property, base ones included.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;
using SQLite;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO
{
    internal class AthleteDTO : EntityDTO, IEquatable<AthleteDTO>
    {
        public string OrganizationId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Defaults to today's local date at midnight, taken when the object is built.
        /// </summary>
        public DateTime BirthDate { get; set; } = DateTime.Now.Date;

        public string Sex { get; set; } = nameof(AthleteSex.Male);

        public int Height { get; set; } = 0;

        /// <summary>
        /// The global:: path is needed because inside this class the HeightUnit property would
        /// otherwise hide the HeightUnit enum type; WeightUnit below has the same clash.
        /// </summary>
        public string HeightUnit { get; set; } = nameof(global::CYMENIA.Common.Data.Units.HeightUnit.Centimeter);

        public float Weight { get; set; } = 0.0f;

        public string WeightUnit { get; set; } = nameof(global::CYMENIA.Common.Data.Units.WeightUnit.Kilogram);

        public string Notes { get; set; } = null;

        public AthleteDTO() : base()
        {

        }

        /// <summary>
        /// Copies every property declared here; a new property must be added both here and in
        /// Equals, or copies and comparisons will miss it.
        /// </summary>
        public AthleteDTO(AthleteDTO value) : base(value)
        {
            OrganizationId = value.OrganizationId;
            Name = value.Name;
            BirthDate = value.BirthDate;
            Sex = value.Sex;
            Height = value.Height;
            HeightUnit = value.HeightUnit;
            Weight = value.Weight;
            WeightUnit = value.WeightUnit;
            Notes = value.Notes;
        }

        /// <summary>
        /// base.Equals returns false for null and for a different runtime type, so the comparisons
        /// below never see a null other, and an AthleteDTO never equals a CacheAthleteDTO.
        /// </summary>
        public bool Equals(AthleteDTO other)
        {
            if (!base.Equals(other)) return false;

            // Sex is compared as its stored name, like the other string fields.
            return
                string.Equals(OrganizationId, other.OrganizationId) &&
                string.Equals(Name, other.Name) &&
                string.Equals(Sex, other.Sex) &&
                string.Equals(HeightUnit, other.HeightUnit) &&
                string.Equals(WeightUnit, other.WeightUnit) &&
                BirthDate == other.BirthDate &&
                Height == other.Height &&
                MathUtil.FloatEquals(Weight, other.Weight) &&
                string.Equals(Notes, other.Notes);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals(obj as AthleteDTO);
        }

        /// <summary>
        /// Uses Id through base plus OrganizationId, both compared in Equals, so equal objects hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(base.GetHashCode(), OrganizationId);
        }

        public override object CreateCachedInstance()
        {
            return new CacheAthleteDTO(this);
        }
    }

    internal class CacheAthleteDTO : AthleteDTO
    {
        public CacheAthleteDTO() : base()
        {
        }

        /// <summary>
        /// After the full copy, VTS and PrimaryVTS are reset to 0 and ModifiedFields to empty;
        /// every other value stays as in the source.
        /// </summary>
        public CacheAthleteDTO(AthleteDTO value) : base(value)
        {
            VTS = 0;
            PrimaryVTS = 0;
            ModifiedFields = "";
        }
    }
}
