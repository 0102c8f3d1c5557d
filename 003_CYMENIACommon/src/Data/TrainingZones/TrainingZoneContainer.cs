/*
 * Holds an ordered list of training zones, two thresholds, the way the zones were calculated, and
 * a flag recording whether a user edited them. UpdateVT and UpdateZone replace a value only when
 * it differs, report whether they did, and set the edited flag unless told not to. Clone copies
 * the list so the copy can be updated on its own, and equality compares every property, including
 * the edited flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data.TrainingZones
{
    public class TrainingZoneContainer : IEquatable<TrainingZoneContainer>
    {
        /// <summary>
        /// Copies the given zones into the internal list once. Passing null zones makes AddRange
        /// throw ArgumentNullException.
        /// </summary>
        public TrainingZoneContainer(TrainingZoneCalculationType type,
            IEnumerable<TrainingZone> zones, Threshold vt1, Threshold vt2, bool userEdited)
        {
            CalculationType = type;
            VT1 = vt1;
            VT2 = vt2;
            IsEdited = userEdited;
            _zones.AddRange(zones);
        }

        /// <summary>
        /// Builds a placeholder state: an unknown calculation type, zero thresholds, and four
        /// all-zero zones from VeryLight to Vigorous measured in Watts, not marked as edited.
        /// </summary>
        public TrainingZoneContainer()
        {
            var vt1 = Threshold.Zero;
            var vt2 = Threshold.Zero;
            var veryLight = new TrainingZone(TrainingZoneTypes.VeryLight, 0, 0, 0, 0, MeasurementUnit.Watts, 0);
            var light = new TrainingZone(TrainingZoneTypes.Light, 0, 0, 0, 0, MeasurementUnit.Watts, 0);
            var moderate = new TrainingZone(TrainingZoneTypes.Moderate, 0, 0, 0, 0, MeasurementUnit.Watts, 0);
            var vigorous = new TrainingZone(TrainingZoneTypes.Vigorous, 0, 0, 0, 0, MeasurementUnit.Watts, 0);

            CalculationType = TrainingZoneCalculationType.Unknown;
            VT1 = vt1;
            VT2 = vt2;
            IsEdited = false;
            _zones.AddRange(new List<TrainingZone>() { veryLight, light, moderate, vigorous });
        }

        public TrainingZoneCalculationType CalculationType { get; private set; }
        public bool IsEdited { get; private set; }

        public Threshold VT1 { get; private set; }
        public Threshold VT2 { get; private set; }

        /// <summary>
        /// Index 1 targets VT1 and index 2 targets VT2; any other index changes nothing and returns
        /// false. This method can only turn the edited flag on: with markEdited false, an earlier
        /// true stays true.
        /// </summary>
        public bool UpdateVT(int index, Threshold value, bool markEdited = true)
        {
            switch (index)
            {
                case 1:
                    if (VT1 != value)
                    {
                        VT1 = value;
                        IsEdited = markEdited || IsEdited;
                        return true;
                    }
                    break;
                case 2:
                    if (VT2 != value)
                    {
                        VT2 = value;
                        IsEdited = markEdited || IsEdited;
                        return true;
                    }
                    break;
            }
            return false;
        }

        public int Count { get { return _zones.Count; } }
        public IEnumerable<TrainingZone> Zones { get { return _zones; } }
        public TrainingZone this[int index]
        {
            get { return _zones[index]; }
        }
        private readonly List<TrainingZone> _zones = new List<TrainingZone>();

        /// <summary>
        /// The index is not checked, so an out-of-range index throws from the list indexer. A value
        /// equal under TrainingZone equality leaves the list and the flag unchanged and returns
        /// false.
        /// </summary>
        public bool UpdateZone(int index, TrainingZone value, bool markEdited = true)
        {
            if (_zones[index] != value)
            {
                _zones[index] = value;
                IsEdited = markEdited || IsEdited;
                return true;
            }
            return false;
        }

        public TrainingZoneContainer Clone()
        {
            // ToArray takes a snapshot of the zones, and because TrainingZone is a struct, the
            // clone holds its own zone values. It also keeps the same calculation type and edited
            // flag.
            return new TrainingZoneContainer(CalculationType, Zones.ToArray(), VT1, VT2, IsEdited);
        }

        public static TrainingZoneContainer CreateEmpty()
        {
            return new TrainingZoneContainer();
        }

        public bool Equals(TrainingZoneContainer other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return CalculationType == other.CalculationType &&
                IsEdited == other.IsEdited &&
                VT1 == other.VT1 &&
                VT2 == other.VT2 &&
                Zones.SafeSequenceEqual(other.Zones);
        }

        public override bool Equals(object obj)
        {
            return obj is TrainingZoneContainer && Equals((TrainingZoneContainer)obj);
        }

        /// <summary>
        /// Null on the left is handled here, and two nulls compare equal. A null on the right
        /// reaches Equals, which returns false.
        /// </summary>
        public static bool operator ==(TrainingZoneContainer lhs, TrainingZoneContainer rhs)
        {
            if (ReferenceEquals(lhs, null))
            {
                return ReferenceEquals(rhs, null);
            }
            return lhs.Equals(rhs);
        }

        public static bool operator !=(TrainingZoneContainer lhs, TrainingZoneContainer rhs)
        {
            return !(lhs == rhs);
        }

        public override int GetHashCode()
        {
            // Hashes only the two thresholds and the zone count, not the zone values, the
            // calculation type or the edited flag.
            var count = Zones.Count();
            return HashCode.Combine(VT1, VT2, count);
        }
    }
}
