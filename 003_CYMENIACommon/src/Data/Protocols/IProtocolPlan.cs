/*
 * A whole test protocol: type, subtype, intensity type, phases and meta fields. Phases are found
 * by type or id, and FindNextPhase returns the one after a given id, so phase order matters. Meta
 * field values are read with a caller-supplied default when a field is absent or unset, and
 * written by field type.
 */
using System.Collections.Generic;

namespace CYMENIA.Common.Data.Protocols {
    public interface IProtocolPlan {
        ProtocolPlanType Type { get; }
        ProtocolPlanSubType SubType { get; }
        ProtocolIntensityType IntensityType { get; }
        IEnumerable<IProtocolPhase> Phases { get; }
        IEnumerable<IProtocolMetaField> MetaFields { get; }
        bool HasInclineValue { get; }
        bool HasIntensityValue { get; }

        string Name { get; set; }
        string Description { get; set; }

        IProtocolPhase FindPhase(ProtocolPhaseType type);
        IProtocolPhase FindPhase(string phaseId);
        IProtocolPhase FindNextPhase(string afterPhaseId);
        bool HasPhase(ProtocolPhaseType type);

        IProtocolMetaField FindMetaField(ProtocolMetaFieldType type);
        T GetFieldValueOrDefault<T>(ProtocolMetaFieldType type, T defaultValue);
        void SetFieldValue<T>(ProtocolMetaFieldType type, T value);
    }
}
