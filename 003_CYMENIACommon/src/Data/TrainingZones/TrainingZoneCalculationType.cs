/*
 * How training zones are derived; Unknown is implicitly 0, the default.
 */
namespace CYMENIA.Common.Data.TrainingZones
{
    public enum TrainingZoneCalculationType
    {
        Unknown,
        VO2MaxLinearRelationship,
        VentilatoryThreshold
    }
}
