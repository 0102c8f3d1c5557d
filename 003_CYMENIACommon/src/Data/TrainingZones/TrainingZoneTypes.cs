/*
 * Training zone levels in implicit order, from VeryLight (0) to Maximal (4).
 */
namespace CYMENIA.Common.Data.TrainingZones
{
    public enum TrainingZoneTypes
    {
        VeryLight,
        Light,
        Moderate,
        Vigorous,
        Maximal
    }
}
