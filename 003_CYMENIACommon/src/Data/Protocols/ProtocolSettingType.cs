/*
 * Keys for plan settings, numbered in blocks by use: 1–3 general, 10–15 step test, 20–25 interval
 * and recovery, 30–31 resting, then 35–39 and 40–44 for the Step2 and Step3 sets. No member is 0,
 * so default(ProtocolSettingType) is not a named value.
 */
namespace CYMENIA.Common.Data.Protocols {
    public enum ProtocolSettingType {
        Duration = 1,
        Intensity = 2,
        Incline = 3,
        StepStartingIntensity = 10,
        StepSize = 11,
        StepDuration = 12,
        StepStartingIncline = 13,
        StepInclineSize = 14,
        StepLimit = 15,
        IntervalStartingIntensity = 20,
        IntervalIntensity = 21,
        IntervalStepSize = 22,
        IntervalDuration = 23,
        RecoveryIntensity = 24,
        RecoveryDuration = 25,
        RestingSettleInDuration = 30,
        RestingMeasurementDuration = 31,
        Step2StartingIntensity = 35,
        Step2Size = 36,
        Step2StartingIncline = 37,
        Step2InclineSize = 38,
        Step2Limit = 39,
        Step3StartingIntensity = 40,
        Step3Size = 41,
        Step3StartingIncline = 42,
        Step3InclineSize = 43,
        Step3Limit = 44
    }
}
