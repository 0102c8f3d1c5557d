/*
 * Ranks VO2 max ratings in ascending order, from VeryPoor (0) to Superior (5).
 */
namespace CYMENIA.Common.Analysis.Studies.StepTest
{
    public enum Vo2MaxScaleRangeType
    {
        VeryPoor,
        Poor,
        Fair,
        Good,
        Excellent,
        Superior,
    }
}
