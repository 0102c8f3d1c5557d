/*
 * Holds one phase of a protocol plan: an id, a phase type, two skip flags and an ordered list of
 * settings whose values stay editable. Phases come from the builder or from CreateCopy, and they
 * compare by value, with settings compared in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data.Protocols.Default
{
	public class DefaultProtocolPhase : IProtocolPhase, IEquatable<DefaultProtocolPhase>
	{
		public DefaultProtocolPhase(string id, ProtocolPhaseType phaseType, 
			IEnumerable<IProtocolSetting> settings,
			bool canSkip, bool canSkipStep)
		{
			Id = id;
			PhaseType = phaseType;
			// Copies the incoming sequence into a new list, so later changes to the caller's list
			// do not reach this phase; null gives an empty list.
			Settings = settings != null ? new List<IProtocolSetting>(settings) : new List<IProtocolSetting>();
			CanSkip = canSkip;
			CanSkipStep = canSkipStep;
		}
		
		public string Id { get; }
		
		public ProtocolPhaseType PhaseType { get; }
		
		public IEnumerable<IProtocolSetting> Settings { get; }
		
		public bool CanSkip { get; }
		
		public bool CanSkipStep { get; }

		public bool HasSetting(ProtocolSettingType type)
		{
			return FindSetting(type) != null;
		}

		public IProtocolSetting FindSetting(ProtocolSettingType type)
		{
			// The first match in list order wins; the result is null when no setting has that
			// type.
			return Settings.Where(x => x.Type == type).FirstOrDefault();
		}

		public static DefaultProtocolPhaseBuilder Builder => new DefaultProtocolPhaseBuilder();

		/// <summary>
		/// The copy keeps the same Id, so id lookups on a copied plan still match, while each
		/// setting is copied so that value edits stay separate.
		/// </summary>
		public IProtocolPhase CreateCopy() {
			List<IProtocolSetting> settings = new List<IProtocolSetting>();
			foreach(IProtocolSetting setting in Settings) {
				settings.Add(setting.CreateCopy());
			}
			return new DefaultProtocolPhase(Id, PhaseType, settings, CanSkip, CanSkipStep);
		}
		
		public bool Equals(DefaultProtocolPhase other)
		{
			if (other == null) return false;
			if (other.GetType() != GetType()) return false;
			return string.Equals(Id, other.Id) && 
			       PhaseType == other.PhaseType && 
			       CanSkip == other.CanSkip &&
			       CanSkipStep == other.CanSkipStep &&
			       Settings.SequenceEqual(other.Settings);
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return Equals(obj as DefaultProtocolPhase);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(Id, PhaseType);
		}
	}
}
