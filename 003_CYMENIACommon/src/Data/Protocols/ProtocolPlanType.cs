/*
 * Kinds of test plan, with None = 0 as the default. StepTest, IntervalTest and FiveOneFiveTest are
 * each one higher than the ProtocolPhaseType member of the same name, so an integer cast between
 * the two enums picks the wrong member.
 */
namespace CYMENIA.Common.Data.Protocols {
    public enum ProtocolPlanType {
        None = 0,
        StepTest = 1,
        IntervalTest = 2,
        FiveOneFiveTest = 3,
        RestingTest = 4
    }
}
