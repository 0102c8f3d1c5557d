/*
 * Compares two training zone containers with null handling. Both null or equal by == count as
 * equal, exactly one null does not, and otherwise the container's own Equals decides.
 */
namespace CYMENIA.Common.Data.TrainingZones
{
    public static class TrainingZoneContainerHelper
    {
        public static bool Equals(TrainingZoneContainer a, TrainingZoneContainer b)
        {
            if (a == null && b == null)
            {
                return true;
            }

            if (a == b)
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            return a.Equals(b);
        }
    }
}
