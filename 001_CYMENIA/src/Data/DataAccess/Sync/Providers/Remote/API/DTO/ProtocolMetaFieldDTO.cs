/*
 * A typed metadata entry of a protocol plan, with its value held as text.
 */
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    internal class ProtocolMetaFieldDTO
    {
        public ProtocolMetaFieldType Type { get; set; }
        public string Value { get; set; }
    }
}
