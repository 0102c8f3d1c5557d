/*
 * Plan variants, with None = 0 as the default for a plan that has no variant.
 */
namespace CYMENIA.Common.Data.Protocols {
    public enum ProtocolPlanSubType {
        None = 0,
        Incline = 1,
        Bruce = 2,
        BruceMod = 3
    }
}
