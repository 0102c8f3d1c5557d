/*
 * Builds a meta field with its starting value for the three RMR field types: sedentary activity
 * level, zero goal weight and the maintain-weight goal. Any other field type, including
 * StepTestDidReachVo2Max, throws InvalidOperationException.
 */
using System;
using CYMENIA.Common.Analysis.Studies.Rmr;

namespace CYMENIA.Common.Data.Protocols.Default
{
    public class DefaultProtocolMetaFieldFactory
    {
        public static IProtocolMetaField Create(ProtocolMetaFieldType type)
        {
            switch (type)
            {
                case ProtocolMetaFieldType.RmrActivityLevel:
                    return new DefaultProtocolMetaField(type, RmrActivityLevels.Sedentary);
                case ProtocolMetaFieldType.RmrGoalWeight:
                    // The literal 0f makes the value a float, which matches GetValueType for
                    // RmrGoalWeight, so the constructor stores it without parsing.
                    return new DefaultProtocolMetaField(type, 0f);
                case ProtocolMetaFieldType.RmrWeightLossGoal:
                    return new DefaultProtocolMetaField(type, RmrWeightLossGoals.MaintainWeight);
            }

            throw new InvalidOperationException();
        }
    }
}
