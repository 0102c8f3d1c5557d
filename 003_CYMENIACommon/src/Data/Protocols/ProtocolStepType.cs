/*
 * Kind of step within a phase, with None = 0 as the default.
 */
namespace CYMENIA.Common.Data.Protocols {
    public enum ProtocolStepType {
        None = 0,
        Intensity = 1,
        Recovery = 2,
        IntensitySecond = 3,
        RecoverySecond = 4
    }
}
