/*
 * Holds one typed setting value as a mutable float, with copying and value-based comparison of
 * type and value.
 */
using System;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data.Protocols.Default
{
	public class DefaultProtocolSetting : IProtocolSetting, IEquatable<DefaultProtocolSetting>
	{
		public DefaultProtocolSetting(ProtocolSettingType type, float value)
		{
			Type = type;
			Value = value;
		}

		public ProtocolSettingType Type { get; }
		
		public float Value { get; set; }

		/// <summary>
		/// Reads the value as minutes, so 2.5 becomes two minutes thirty seconds.
		/// </summary>
		public TimeSpan ValueAsTimeSpan => TimeSpan.FromMinutes(Value);

		/// <summary>
		/// Returns a fresh object, so value edits on the copy leave this one unchanged.
		/// </summary>
		public IProtocolSetting CreateCopy()
		{
			return new DefaultProtocolSetting(Type, Value);
		}

		public bool Equals(DefaultProtocolSetting other)
		{
			if (other == null) return false;
			if (other.GetType() != GetType()) return false;
			// The value comparison goes through MathUtil.FloatEquals rather than ==.
			return Type == other.Type && 
			       MathUtil.FloatEquals(Value, other.Value);
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return Equals(obj as DefaultProtocolSetting);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(Type, Value);
		}
	}
}
