/*
 * One phase of a plan, identified by Id and phase type, with skip permissions and typed settings
 * that are looked up by ProtocolSettingType. CreateCopy yields a separate phase.
 */
using System.Collections.Generic;

namespace CYMENIA.Common.Data.Protocols {
    public interface IProtocolPhase {
        string Id { get; }
        ProtocolPhaseType PhaseType { get; }
        bool CanSkip { get; }
        bool CanSkipStep { get; }
        bool HasSetting(ProtocolSettingType type);
        IEnumerable<IProtocolSetting> Settings { get; }
        IProtocolSetting FindSetting(ProtocolSettingType type);
        IProtocolPhase CreateCopy();
    }
}
