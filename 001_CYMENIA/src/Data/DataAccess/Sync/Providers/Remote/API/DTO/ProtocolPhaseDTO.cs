/*
 * One phase of a protocol plan: its id and type, its typed settings, and whether the phase or a
 * single step may be skipped.
 */
using System.Collections.Generic;
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    internal class ProtocolPhaseDTO
    {
        public string Id { get; set; }
        public ProtocolPhaseType PhaseType { get; set; }
        public IEnumerable<ProtocolSettingDTO> Settings { get; set; }
        public bool CanSkip { get; set; }
        public bool CanSkipStep { get; set; }
    }
}
