/*
 * One session log entry: a time, a record type, a numeric value and a free-text detail.
 */
using CYMENIA.Common.Data;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    internal class SessionLogItemDTO
    {
        public ulong Time { get; set; }

        public MeasurementRecordType Type { get; set; }

        public double Value { get; set; }

        public string Detail { get; set; }
    }
}
