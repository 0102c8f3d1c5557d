/*
 * Protocol plan sent with a session: its type, subtype and intensity type, plus its phases and
 * metadata fields, both of which start out as empty lists.
 */
using System.Collections.Generic;
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    internal class ProtocolPlanDTO
    {
        public ProtocolPlanType Type { get; set; }
        public ProtocolPlanSubType SubType { get; set; }
        public ProtocolIntensityType IntensityType { get; set; }
        public IEnumerable<ProtocolPhaseDTO> Phases { get; set; } = new List<ProtocolPhaseDTO>();
        public IList<ProtocolMetaFieldDTO> MetaFields { get; set; } = new List<ProtocolMetaFieldDTO>();
    }
}
