/*
 * Base for the SQLite entity rows: an Id primary key, long VTS and PrimaryVTS values, a PrimaryId,
 * a Deleted flag and a ModifiedFields string. Subclasses extend the copy constructor and Equals
 * and supply CreateCachedInstance. IgnoreModifiedAttribute marks every base property except
 * Deleted; the attribute itself has no members.
 */
using System;
using SQLite;
using CYMENIA.Common.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO
{
    internal abstract class EntityDTO : IEquatable<EntityDTO>
    {
        [PrimaryKey]
        [IgnoreModified]
        public string Id { get; set; }

        [IgnoreModified]
        public long VTS { get; set; }

        [IgnoreModified]
        public string PrimaryId { get; set; }

        [IgnoreModified]
        public long PrimaryVTS { get; set; }

        public bool Deleted { get; set; } = false;

        [IgnoreModified]
        public string ModifiedFields { get; set; } = string.Empty;

        public EntityDTO()
        {
        }

        public EntityDTO(EntityDTO value)
        {
            Id = value.Id;
            VTS = value.VTS;
            PrimaryId = value.PrimaryId;
            PrimaryVTS = value.PrimaryVTS;
            ModifiedFields = value.ModifiedFields;
            Deleted = value.Deleted;
        }

        /// <summary>
        /// Requires the exact same runtime type, so an entity never equals its Cache subclass copy
        /// even with identical values; a null other gives false.
        /// </summary>
        public bool Equals(EntityDTO other)
        {
            if (other == null) return false;
            if (other.GetType() != GetType()) return false;

            return
                Deleted == other.Deleted &&
                VTS == other.VTS &&
                PrimaryVTS == other.PrimaryVTS &&
                string.Equals(Id, other.Id) &&
                string.Equals(PrimaryId, other.PrimaryId) &&
                string.Equals(ModifiedFields, other.ModifiedFields);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return Equals(obj as EntityDTO);
        }

        public override int GetHashCode()
        {
            // Hashes Id alone; each subclass combines this with some of its own fields.
            return HashCode.Combine(Id);
        }

        /// <summary>
        /// AthleteDTO, OrganizationDTO, SessionDataDTO and SessionMetaDTO implement this by
        /// returning a Cache copy with VTS and PrimaryVTS set to 0 and ModifiedFields emptied.
        /// </summary>
        public abstract object CreateCachedInstance();
    }

    internal class IgnoreModifiedAttribute : Attribute
    {
        public IgnoreModifiedAttribute() : base()
        {
        }
    }
}
