/*
 * Represents a protocol plan: its type, subtype and intensity type, an ordered list of phases, a
 * list of meta fields, and an editable name and description. Lookups search those lists in order.
 * Meta field values are read and written only when the requested generic type matches the field's
 * value type exactly; on a mismatch the call logs an error and does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data.Protocols.Default
{
	public class DefaultProtocolPlan : IProtocolPlan, IEquatable<DefaultProtocolPlan>
	{
		public DefaultProtocolPlan(ProtocolPlanType type, ProtocolPlanSubType subtype, ProtocolIntensityType intensityType, 
			IEnumerable<IProtocolPhase> phases = null,
			IEnumerable<IProtocolMetaField> fields = null,
			string name = "",
			string description = "")
		{
			Type = type;
			SubType = subtype;
			IntensityType = intensityType;
			Name = name ?? "";
			Description = description ?? "";
			// ToList copies the sequences, so the plan owns its lists; null produces empty lists.
			Phases = phases != null ? phases.ToList() : new List<IProtocolPhase>();
			MetaFields = fields != null ? fields.ToList() : new List<IProtocolMetaField>();
		}
		
		/// <summary>
		/// Copy constructor: phases and meta fields are deep-copied through CreateCopy while phase
		/// ids are kept, so the copy can be edited without touching the source.
		/// </summary>
		public DefaultProtocolPlan(IProtocolPlan value): this(value.Type, value.SubType, value.IntensityType, 
			value.Phases.Select(x => x.CreateCopy()), 
			value.MetaFields.Select(x => x.CreateCopy()), 
			value.Name, 
			value.Description)
		{
		}

		public ProtocolPlanType Type { get; }

		public ProtocolPlanSubType SubType { get;  }
		
		public ProtocolIntensityType IntensityType { get; set; }
		
		public IEnumerable<IProtocolPhase> Phases { get; }
		
		public IEnumerable<IProtocolMetaField> MetaFields { get; }
		
		public string Name { get; set; }
		
		public string Description { get; set; }

		public bool HasInclineValue {
			get { 
				// Mirrors the subtype test in DefaultProtocolPhaseFactory, so only these subtypes
				// have incline settings in a default plan.
				return SubType == ProtocolPlanSubType.Incline || SubType == ProtocolPlanSubType.Bruce || SubType == ProtocolPlanSubType.BruceMod;
			}
		}

		public bool HasIntensityValue {
			get {
				return Type != ProtocolPlanType.RestingTest;
			}
		}
		
		public bool HasPhase(ProtocolPhaseType type)
		{
			return FindPhase(type) != null;
		}

		public IProtocolPhase FindPhase(ProtocolPhaseType type)
		{
			return Phases.Where(x => x.PhaseType == type).FirstOrDefault();
		}
		
		public IProtocolPhase FindPhase(string phaseId)
		{
			return Phases.Where(x => x.Id == phaseId).FirstOrDefault();
		}

		/// <summary>
		/// SkipWhile drops the phases before the one with the given id, and Skip(1) drops that
		/// phase too. With phases A, B, C and id B the result is C; for C or an unknown id the
		/// result is null.
		/// </summary>
		public IProtocolPhase FindNextPhase(string afterPhaseId)
		{
			IEnumerable<IProtocolPhase> skipped = Phases.SkipWhile(x => x.Id != afterPhaseId);
			return skipped?.Skip(1).FirstOrDefault(); 
		}

		public IProtocolMetaField FindMetaField(ProtocolMetaFieldType type)
		{
			return MetaFields.Where(x => x.Type == type).FirstOrDefault();
		}

		public T GetFieldValueOrDefault<T>(ProtocolMetaFieldType type, T defaultValue)
		{
			IProtocolMetaField field = MetaFields.Where(x => x.Type == type).FirstOrDefault();
			// The type must match exactly. Asking for int on a float field falls back to
			// defaultValue and logs an error.
			if(field != null && field.ValueType == typeof(T)) {
				return field.GetValueOrDefault(defaultValue);
			}
			Log.Error($"failed attempt to find protocol meta field {Type} {type}, with {typeof(T)} {defaultValue}");
			return defaultValue;
		}

		public void SetFieldValue<T>(ProtocolMetaFieldType type, T value)
		{
			IProtocolMetaField field = MetaFields.Where(x => x.Type == type).FirstOrDefault();
			if(field != null && field.ValueType == typeof(T)) {
				field.SetValue(value);
			} else {
				Log.Error($"failed attempt to find protocol meta field failed {Type} {type}, with {typeof(T)} {value}");
			}
		}
		
		public static DefaultProtocolPlanBuilder Builder => new DefaultProtocolPlanBuilder();
		
		public bool Equals(DefaultProtocolPlan other)
		{
			// Name and Description are not compared, so plans that differ only in those are equal;
			// phases and meta fields must match in order.
			if (other == null) return false;
			if (other.GetType() != GetType()) return false;
			return Type == other.Type && 
			       SubType == other.SubType &&
			       IntensityType == other.IntensityType &&
			       Phases.SequenceEqual(other.Phases) &&
			       MetaFields.SequenceEqual(other.MetaFields);
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return Equals(obj as DefaultProtocolPlan);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(Type, IntensityType);
		}
	}
}
