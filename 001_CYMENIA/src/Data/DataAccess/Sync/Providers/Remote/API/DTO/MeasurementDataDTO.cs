/*
 * One measurement series for a type and channel, with its points as time and value pairs and the
 * identifiers of the devices that produced it.
 */
using System.Collections.Generic;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    internal class MeasurementDataDTO
    {
        public string Type { get; set; }
        public string Channel { get; set; }
        /// <summary>
        /// Both lists start out empty rather than null.
        /// </summary>
        public IList<MeasurementDataPointDTO> Points { get; set; } = new List<MeasurementDataPointDTO>();
        public IList<string> DeviceIdentifiers { get; set; } = new List<string>();
        /// <summary>
        /// Append: Points holds only the points after the TotalPoints already sent.
        /// </summary>
        public MeasurementUpdateType UpdateType { get; set; }
        public int TotalPoints { get; set; }
    }

    public class MeasurementDataPointDTO
    {
        public ulong Time { get; set; }
        public float Value { get; set; }
    }
}
