/*
 * Keys for plan meta fields: three Rmr fields, plus an obsolete member kept at value 3 so stored
 * data still resolves.
 */
using System;

namespace CYMENIA.Common.Data.Protocols {
    public enum ProtocolMetaFieldType {
        RmrActivityLevel = 0,
        RmrWeightLossGoal = 1,
        RmrGoalWeight = 2,
        [Obsolete("This type has been deprecated. leaving it in to avoid any deserialization errors")]
        StepTestDidReachVo2Max = 3,
    }
}
