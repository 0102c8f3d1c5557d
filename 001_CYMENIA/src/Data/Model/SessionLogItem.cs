/*
 * An immutable log entry holding a time, record type, numeric value and detail text. It has value
 * equality and a shared comparer that orders entries by Time, which SessionData uses to keep its
 * log sorted.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Data;
using CYMENIA.Common.Util;

namespace CYMENIA.Data.Model
{
	public class SessionLogItem : IEquatable<SessionLogItem>, IMeasurementRecord
    {
		public class TimeSorter : IComparer<SessionLogItem> {
			public int Compare(SessionLogItem x, SessionLogItem y) {
				return x.Time.CompareTo(y.Time);
			}
		}

		/// <summary>
		/// Compares Time only, so two entries at the same time compare as equal for sorting.
		/// </summary>
		public static readonly TimeSorter TimeComparer = new TimeSorter();			

		public SessionLogItem( SessionLogItem value ) : this( value.Time, value.Type, value.Value, value.Detail ) {
		}

		public SessionLogItem( TimeSpan time, MeasurementRecordType type, double value, string detail ) {
			Time	=	time;
			Type	=	type;
			// A null detail becomes an empty string, so Detail is never null.
			Detail	=	detail ?? string.Empty;
			Value	=	value;
		}

		public MeasurementRecordType	Type	{	get;	}
		public TimeSpan					Time	{	get;	}
		public string					Detail	{	get;	}
		public double					Value	{	get;	}

		public bool Equals( SessionLogItem other )
		{
			if (other == null)
			{
				return false;
			}

			return (Type == other.Type) 
				&& TimeSpan.Equals(Time, other.Time) 
				&& double.Equals(Value, other.Value)
				&& string.Equals(Detail, other.Detail);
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

			return Equals(obj as SessionLogItem);
		}

		public override int GetHashCode()
		{
			// Hashes Type and Time only. Items that are equal under Equals agree on both, so equal
			// items share a hash.
			return HashCode.Combine( Type, Time );
		}
	}
}
