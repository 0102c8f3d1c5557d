/*
 * A sync version that wraps a single long, vts; equality, ordering, hashing and text all use that
 * number alone. ZERO is the starting point the providers use when a reset is forced.
 * IsZeroOrInvalid is true for any value at or below zero, such as ZERO, INVALID or any other
 * negative value. Next returns a new version one higher and leaves the original unchanged.
 */
using System;

namespace CYMENIA.Data.DataAccess.Sync
{
    public struct SyncEntityVersion : IComparable<SyncEntityVersion>, IEquatable<SyncEntityVersion>
    {
        public static readonly SyncEntityVersion ZERO = new SyncEntityVersion(0);
        /// <summary>
        /// No version known; below every real version.
        /// </summary>
        public static readonly SyncEntityVersion INVALID = new SyncEntityVersion(-1);

        public static SyncEntityVersion From(long value)
        {
            return new SyncEntityVersion(value);
        }

        public SyncEntityVersion(long value)
        {
            this.vts = value;
        }

        public long vts { get; }

        /// <summary>
        /// Example: 0 and -1 give true and 1 gives false; for such a latest version,
        /// RequestModifiedEntitiesRequired always returns true.
        /// </summary>
        public bool IsZeroOrInvalid => vts <= 0;

        public SyncEntityVersion Next()
        {
            return new SyncEntityVersion(vts + 1);
        }

        /// <summary>
        /// Returns exactly 1, 0 or -1. All the comparison and equality operators below are defined
        /// through it, so ordering and equality cannot disagree.
        /// </summary>
        public static int CompareTo(SyncEntityVersion a, SyncEntityVersion b)
        {
            if (a.vts > b.vts)
            {
                return 1;
            }
            if (a.vts == b.vts)
            {
                return 0;
            }
            return -1;
        }

        public int CompareTo(SyncEntityVersion x)
        {
            return CompareTo(this, x);
        }

        public static bool operator < (SyncEntityVersion x, SyncEntityVersion y)
        {
            return CompareTo(x, y) < 0;
        }

        public static bool operator > (SyncEntityVersion x, SyncEntityVersion y)
        {
            return CompareTo(x, y) > 0;
        }

        public static bool operator <= (SyncEntityVersion x, SyncEntityVersion y)
        {
            return CompareTo(x, y) <= 0;
        }

        public static bool operator >= (SyncEntityVersion x, SyncEntityVersion y)
        {
            return CompareTo(x, y) >= 0;
        }

        public static bool operator == (SyncEntityVersion x, SyncEntityVersion y)
        {
            return CompareTo(x, y) == 0;
        }

        public static bool operator != (SyncEntityVersion x, SyncEntityVersion y)
        {
            return CompareTo(x, y) != 0;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj)) 
            {
                return true;
            }
            // A boxed value of another type compares false; a boxed SyncEntityVersion is equal
            // when its vts matches.
            return obj is SyncEntityVersion && CompareTo(this, (SyncEntityVersion)obj) == 0;
        }

        public override int GetHashCode()
        {
            // Consistent with Equals, because equal versions have equal vts.
            return vts.GetHashCode();
        }

        public bool Equals(SyncEntityVersion other)
        {
            return this.vts == other.vts;
        }

        public override string ToString()
        { 
            // Only the number, for example "12", as used in the sync endpoint paths.
            return vts.ToString();
        }
    }
}
