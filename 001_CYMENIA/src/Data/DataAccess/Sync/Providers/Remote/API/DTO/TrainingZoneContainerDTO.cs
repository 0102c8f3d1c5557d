/*
 * Carries training zones between app and cloud: a container holds the calculation type, an edited
 * flag, two thresholds and its zones, each with a type, BPM, VO2, VCO2, intensity, calories and
 * intensity unit.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Data.TrainingZones;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    public class TrainingZoneContainerDTO
    {
        public TrainingZoneCalculationType CalculationType { get; set; }
        public bool IsEdited { get; set; }
        public ThresholdDTO VT1 { get; set; }
        public ThresholdDTO VT2 { get; set; }
        /// <summary>
        /// Starts as an empty list, so a container built in code has no null zone list.
        /// </summary>
        public IEnumerable<TrainingZoneDTO> Zones { get; set; } = new List<TrainingZoneDTO>();
    }

    public class TrainingZoneDTO
    {
        public string Type { get; set; }
        public double BPM { get; set; }
        public double VO2 { get; set; }
        public double VCO2 { get; set; }
        public double Intensity { get; set; }
        public double Calories { get; set; }
        public string IntensityUnit { get; set; }
    }
}
