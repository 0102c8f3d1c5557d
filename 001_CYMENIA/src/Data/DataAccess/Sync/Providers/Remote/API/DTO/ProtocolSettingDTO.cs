/*
 * A single typed numeric setting of a protocol phase.
 */
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    internal class ProtocolSettingDTO
    {
        public ProtocolSettingType Type { get; set; }
        public float Value { get; set; }
    }
}
