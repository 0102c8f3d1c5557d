/*
 * Builds user-facing names for protocol plans. The type-level overload maps the plan type to a
 * fixed English name, and for step tests the subtype picks the name. The plan overload puts the
 * plan's own name in front when it has one.
 */
using System;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Protocols.Plans;

namespace CYMENIA.Common.Data.TypeExtensions
{
    public static class ProtocolTypeNames
    {
        public static string DisplayName(this ProtocolPlanType type, ProtocolPlanSubType subtype = ProtocolPlanSubType.None)
        {
            switch (type)
            {
                case ProtocolPlanType.StepTest:
                {
                    // Only step tests consult the subtype. Every subtype other than Bruce and
                    // BruceMod falls back to the generic name.
                    switch (subtype)
                    {
                        case ProtocolPlanSubType.Bruce:
                            return "Bruce Protocol";
                        case ProtocolPlanSubType.BruceMod:
                            return "Modified Bruce Protocol";
                        default:
                            return "Graded Exercise Test";
                    }
                }
                case ProtocolPlanType.IntervalTest:
                    return "Intervals";
                case ProtocolPlanType.FiveOneFiveTest:
                    return "5-1-5 Interval";
                case ProtocolPlanType.RestingTest:
                    return "Resting Metabolism Test";
                case ProtocolPlanType.None:
                    return "Free";
                default:
                    // Plan types without a case give an empty string.
                    return "";
            }
        }

        public static string DisplayName(this IProtocolPlan plan)
        {
            // A null plan is named as the None type, "Free". For example, a step test plan named
            // "Morning" with subtype Bruce gives "Morning (Bruce Protocol)".
            string s = DisplayName(ProtocolPlanType.None);
            if (plan != null)
            {
                s = DisplayName(plan.Type, plan.SubType);
                // An empty or whitespace-only name is ignored, leaving only the type name.
                if (!string.IsNullOrWhiteSpace(plan.Name))
                {
                    s = plan.Name + " (" + s + ")";
                }
            }

            return s;
        }
    }
}
