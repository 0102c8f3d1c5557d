/*
 * Immutable value snapshot of an athlete's identification, weight and height with their units,
 * built directly or from an Athlete through CreateFrom and compared field by field.
 */
using System;

using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;

namespace CYMENIA.Data.Model
{
    public struct SessionAthlete : IEquatable<SessionAthlete>
    {

        #region Constructors

        /// <summary>
        /// Every property is get-only, so this copy can never diverge from its source.
        /// </summary>
        public SessionAthlete(SessionAthlete value) : this(value.Identification, value.Weight, value.WeightUnit, value.Height, value.HeightUnit)
        {
        }

        public SessionAthlete(string identification, float weight, WeightUnit weightUnit, int height, HeightUnit heightUnit)
        {
            Identification = identification;
            Weight = weight;
            WeightUnit = weightUnit;
            Height = height;
            HeightUnit = heightUnit;
        }

        #endregion

        public string Identification { get; }

        public float Weight { get; }
        public WeightUnit WeightUnit { get; }

        public int Height { get; }
        public HeightUnit HeightUnit { get; }

        /// <summary>
        /// Reads the five profile values of user once; later changes to user do not reach the
        /// returned value.
        /// </summary>
        public static SessionAthlete CreateFrom(Athlete user)
        {
            return new SessionAthlete(user.Identification, user.Weight, user.WeightUnit, user.Height, user.HeightUnit);
        }

        #region Equality
        /// <summary>
        /// Weight goes through MathUtil.FloatEquals, while the other four fields use exact
        /// comparison.
        /// </summary>
        public bool Equals(SessionAthlete other)
        {
            if (other.GetType() != this.GetType()) return false;

            return string.Equals(Identification, other.Identification) &&
                Height == other.Height &&
                HeightUnit == other.HeightUnit &&
                MathUtil.FloatEquals(Weight, other.Weight) &&
                WeightUnit == other.WeightUnit;

        }

        public override bool Equals(object obj)
        {
            if (obj is SessionAthlete d)
            {
                if (obj == null) return false;
                if (object.ReferenceEquals(this, obj)) return true;
                return Equals(d);
            }
            return false;
        }

        /// <summary>
        /// Hashing only Identification stays consistent with Equals, since equal values always
        /// share an identification.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Identification);
        }
        #endregion Equality
    }
}
