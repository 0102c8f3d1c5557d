/*
 * Compares two protocol plans with null handling. Both null or the same reference count as equal,
 * exactly one null does not, and otherwise the plan's own Equals decides.
 */
namespace CYMENIA.Common.Data.Protocols
{
    public static class ProtocolPlanHelper
    {
        public static bool Equals(IProtocolPlan plan, IProtocolPlan other)
        {
            if (plan == null && other == null)
            {
                return true;
            }

            if (plan == other)
            {
                return true;
            }

            if (plan == null || other == null)
            {
                return false;
            }

            return plan.Equals(other);
        }
    }
}
