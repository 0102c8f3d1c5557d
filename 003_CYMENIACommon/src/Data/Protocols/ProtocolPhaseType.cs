/*
 * Kinds of protocol phase. None is -1, so the default value 0 means StepTest, not "no phase".
 */
namespace CYMENIA.Common.Data.Protocols {
    public enum ProtocolPhaseType {
        None = -1,
        StepTest = 0,
        IntervalTest = 1,
        FiveOneFiveTest = 2,
        RestingSettleIn = 3,
        RestingMeasurement = 4,
        WarmUp = 5,
        CoolDown = 6
    }
}
