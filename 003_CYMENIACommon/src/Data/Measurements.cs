/*
 * Defines small immutable value types for timed measurement readings: a time/value point, an
 * identifier made of channel, type and optional label, samples that pair an identifier with a
 * point and units (one also carrying a weight), a channel/type/value triple and a two-dimensional
 * point. Float and double fields are compared through the FloatEquals and DoubleEquals extensions
 * rather than with ==, while hash codes use the integer part of those values. Samples take their
 * units from the measurement type's DefaultUnits when none are passed. Identifier equality is
 * defined by its CompareTo ordering.
 */
using System;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data
{
	/// <summary>
	/// IsReal is left out of equality, so a real point at time zero with value 0 is equal to the
	/// non-real Zero sentinel.
	/// </summary>
	public struct MeasurementDataPoint : IEquatable<MeasurementDataPoint>
	{
		public MeasurementDataPoint(TimeSpan time, float value, bool isReal = true)
		{
			Time = time;
			Value = value;
			IsReal = isReal;
		}

		public TimeSpan Time { get; }
		public float Value { get; }
		public bool IsReal { get; }
		/// <summary>
		/// Because IsReal is ignored, this is true for any point at time zero whose value
		/// FloatEquals 0.
		/// </summary>
		public bool IsZero { get { return Equals(Zero); } }

		public bool Equals(MeasurementDataPoint other) => Time.Equals(other.Time) && Value.FloatEquals(other.Value);
		public override bool Equals(object obj) => obj is MeasurementDataPoint && Equals((MeasurementDataPoint)obj);
		/// <summary>
		/// The value is truncated toward zero, so 2.7 and 2.2 both hash as 2.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine(Time, (int)Value);
		/// <summary>
		/// Every placeholder is optional, so 12.34 seconds prints as "12.3" and a zero time or
		/// value prints with no digits.
		/// </summary>
		public override string ToString() => Time.TotalSeconds.ToString("######.#") + " , " + Value.ToString("#.##");

		/// <summary>
		/// All three sentinels have IsReal set to false, which separates them from points built
		/// through Create.
		/// </summary>
		public static readonly MeasurementDataPoint Default = new MeasurementDataPoint(TimeSpan.Zero, -1, false);
		public static readonly MeasurementDataPoint Zero = new MeasurementDataPoint(TimeSpan.Zero, 0, false);
		public static readonly MeasurementDataPoint Posion = new MeasurementDataPoint(TimeSpan.FromSeconds(-99901), -99901, false);

		/// <summary>
		/// Always marks the point as real, the same as the constructor's default.
		/// </summary>
		public static MeasurementDataPoint Create(TimeSpan time, float value) => new MeasurementDataPoint(time, value, true);

		public static bool operator ==(MeasurementDataPoint lhs, MeasurementDataPoint rhs) => lhs.Equals(rhs);
		public static bool operator !=(MeasurementDataPoint lhs, MeasurementDataPoint rhs) => !lhs.Equals(rhs);
	}

	//MeasurementIdentifier = MeasurementChannel + MeasurementType (+ Label)
	public struct MeasurementIdentifier : IEquatable<MeasurementIdentifier>, IComparable<MeasurementIdentifier>
	{
		private readonly string _id;

		public MeasurementIdentifier(MeasurementChannel channel, MeasurementType type, string label = null)
		{
			Channel = channel;
			Type = type;
			// A null label is stored as an empty string, so Label is never null and ToString ends
			// with a trailing "-" when there is no label.
			Label = (label ?? string.Empty);
			_id = string.Format("{0}-{1}-{2}", Channel, Type, Label).ToLowerInvariant();
		}

		public MeasurementChannel Channel { get; }
		public MeasurementType Type { get; }
		public string Label { get; }

		/// <summary>
		/// Only Channel and Type feed the hash, so identifiers that differ only in Label share a
		/// hash code.
		/// </summary>
		public override int GetHashCode() => Channel.GetHashCode() + Type.GetHashCode();
		public override string ToString() => string.Format("{0}-{1}-{2}", Channel, Type, Label);

		/// <summary>
		/// Orders by channel descending, then type ascending. Label is compared,
		/// case-insensitively, only when both types are UserDefined. For example, two UserDefined
		/// identifiers on one channel labelled "a" and "A" compare as 0. For any other type the
		/// label is ignored.
		/// </summary>
		public int CompareTo(MeasurementIdentifier other)
		{
			// A greater channel returns -1, so it sorts before a lesser one.
			if (Channel > other.Channel) return -1;
			if (Channel == other.Channel)
			{
				var typeOrder = Type.CompareTo(other.Type);
				if (typeOrder == 0 && Type == MeasurementType.UserDefined)
				{
					return StringComparer.OrdinalIgnoreCase.Compare(Label, other.Label);
				}
				return typeOrder;
			}
			return 1;
		}

		/// <summary>
		/// Uses MeasurementChannel.Default and no label.
		/// </summary>
		public static MeasurementIdentifier Create(MeasurementType type) => new MeasurementIdentifier(MeasurementChannel.Default, type);
		public static MeasurementIdentifier Create(MeasurementChannel channel, MeasurementType type) => new MeasurementIdentifier(channel, type);

		/// <summary>
		/// For two struct copies the type check always passes, so the result rests on CompareTo
		/// returning 0. Two non-UserDefined identifiers with different labels are therefore equal.
		/// </summary>
		public bool Equals(MeasurementIdentifier other) => GetType() == other.GetType() && (ReferenceEquals(this, other) || CompareTo(other) == 0);
		public override bool Equals(object obj) => ((obj is MeasurementIdentifier) && Equals((MeasurementIdentifier)obj));

		public static bool operator ==(MeasurementIdentifier lhs, MeasurementIdentifier rhs) => lhs.Equals(rhs);
		public static bool operator !=(MeasurementIdentifier lhs, MeasurementIdentifier rhs) => !lhs.Equals(rhs);
	}

	public struct MeasurementSampleWithWeight : IMeasurementSample, IEquatable<MeasurementSampleWithWeight>
	{
		public MeasurementSampleWithWeight(MeasurementIdentifier id, MeasurementDataPoint data, double weight = 1.0, MeasurementUnit? units = null)
		{
			Identifier = id;
			Data = data;
			Weight = weight;
			// A nullable parameter lets a caller pass explicit units. Otherwise the identifier's
			// type supplies the default units.
			if (units.HasValue)
			{
				Units = units.Value;
			}
			else
			{
				Units = id.Type.DefaultUnits();
			}

		}

		public MeasurementIdentifier Identifier { get; }
		public MeasurementDataPoint Data { get; }
		public MeasurementUnit Units { get; }

		public TimeSpan Time { get { return Data.Time; } }
		public float Value { get { return Data.Value; } }
		/// <summary>
		/// Set only by the constructor, and the default weight is 1.0.
		/// </summary>
		public double Weight { get; private set; }
		

		/// <summary>
		/// Weight and Units take no part in equality. Only the identifier and the data point are
		/// compared.
		/// </summary>
		public bool Equals(MeasurementSampleWithWeight other)
		{
			if (Identifier.Equals(other.Identifier))
				return Data.Equals(other.Data);
			return false;
		}

		public override bool Equals(object obj) => obj is MeasurementSampleWithWeight && Equals((MeasurementSampleWithWeight)obj);
		public override int GetHashCode() => HashCode.Combine(Identifier.GetHashCode(), Data.GetHashCode());

		public static MeasurementSampleWithWeight Create(MeasurementIdentifier id, MeasurementDataPoint data, double weight = 1.0, MeasurementUnit? units = null) => new MeasurementSampleWithWeight(id, data, weight, units);
		/// <summary>
		/// Builds the point through MeasurementDataPoint.Create, so it is marked real.
		/// </summary>
		public static MeasurementSampleWithWeight Create(MeasurementIdentifier id, TimeSpan time, float value, double weight = 1.0, MeasurementUnit? units = null) => new MeasurementSampleWithWeight(id, MeasurementDataPoint.Create(time, value), weight, units);

		public static bool operator ==(MeasurementSampleWithWeight lhs, MeasurementSampleWithWeight rhs) => lhs.Equals(rhs);
		public static bool operator !=(MeasurementSampleWithWeight lhs, MeasurementSampleWithWeight rhs) => !lhs.Equals(rhs);
	}

	/// <summary>
	/// Same as the weighted sample but without a weight. Equality and hashing use only the
	/// identifier and the data point, not the units.
	/// </summary>
	public struct MeasurementSample : IMeasurementSample, IEquatable<MeasurementSample>
	{
		public MeasurementSample(MeasurementIdentifier id, MeasurementDataPoint data, MeasurementUnit? units = null)
		{
			Identifier = id;
			Data = data;
			if (units.HasValue)
			{
				Units = units.Value;
			}
			else
			{
				Units = id.Type.DefaultUnits();
			}

		}

		public MeasurementIdentifier Identifier { get; }
		public MeasurementDataPoint Data { get; }
		public MeasurementUnit Units { get; }
		
		public TimeSpan Time { get { return Data.Time; } }
		public float Value { get { return Data.Value; } }


		public bool Equals(MeasurementSample other)
		{
			if (Identifier.Equals(other.Identifier))
				return Data.Equals(other.Data);
			return false;
		}

		public override bool Equals(object obj) => obj is MeasurementSample && Equals((MeasurementSample)obj);
		public override int GetHashCode() => HashCode.Combine(Identifier.GetHashCode(), Data.GetHashCode());

		public static MeasurementSample Create(MeasurementIdentifier id, MeasurementDataPoint data, MeasurementUnit? units = null) => new MeasurementSample(id, data, units);
		/// <summary>
		/// The point built here is marked real.
		/// </summary>
		public static MeasurementSample Create(MeasurementIdentifier id, TimeSpan time, float value, MeasurementUnit? units = null) => new MeasurementSample(id, MeasurementDataPoint.Create(time, value), units);



		public static bool operator ==(MeasurementSample lhs, MeasurementSample rhs) => lhs.Equals(rhs);
		public static bool operator !=(MeasurementSample lhs, MeasurementSample rhs) => !lhs.Equals(rhs);
	}

	public struct MeasurementValue : IEquatable<MeasurementValue>
	{
		public MeasurementValue(MeasurementChannel channel, MeasurementType type, float value)
		{
			// The identifier gets no label, so its Label is empty.
			Id = new MeasurementIdentifier(channel, type);
			Value = value;
		}

		public MeasurementIdentifier Id { get; }
		public MeasurementType Type { get { return Id.Type; } }
		public MeasurementChannel Channel { get { return Id.Channel; } }
		public float Value { get; }

		public bool Equals(MeasurementValue other) => Id.Equals(other.Id) && Value.FloatEquals(other.Value);
		public override bool Equals(object obj) => obj is MeasurementValue && Equals((MeasurementValue)obj);
		/// <summary>
		/// Hashes the value's integer part, matching the data point's approach.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine(Id.GetHashCode(), (int)Value);

		public static bool operator ==(MeasurementValue lhs, MeasurementValue rhs) => lhs.Equals(rhs);
		public static bool operator !=(MeasurementValue lhs, MeasurementValue rhs) => !lhs.Equals(rhs);
	}

	public struct PointValue : IEquatable<PointValue>
	{
		public static readonly PointValue ZERO = new PointValue(0.0, 0.0);

		public PointValue(Double x, Double y)
		{
			X = x;
			Y = y;
		}

		public Double X { get; }
		public Double Y { get; }

		public static bool operator ==(PointValue lhs, PointValue rhs) => lhs.Equals(rhs);
		public static bool operator !=(PointValue lhs, PointValue rhs) => !lhs.Equals(rhs);

		/// <summary>
		/// Each axis is compared with DoubleEquals on its own.
		/// </summary>
		public bool Equals(PointValue other) => X.DoubleEquals(other.X) && Y.DoubleEquals(other.Y);
		public override bool Equals(object obj) => obj is PointValue && Equals((PointValue)obj);
		/// <summary>
		/// Both coordinates are truncated toward zero, so (1.9, 2.1) hashes like (1, 2).
		/// </summary>
		public override int GetHashCode() => HashCode.Combine((int)X, (int)Y);
		/// <summary>
		/// The doubles are formatted with the current culture's default formatting.
		/// </summary>
		public override string ToString() => $"{X},{Y}";
	}
}
