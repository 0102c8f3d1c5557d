/*
 * Lists weight-loss goal choices whose Description attributes give display text; every member but
 * MaintainWeight describes a numeric rate, e.g. Quarter shows "0.25".
 */
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Analysis.Studies.Rmr
{
    public enum RmrWeightLossGoals
    {
        [Description("Maintain Weight")]
        MaintainWeight,
        [Description("0.25")]
        Quarter,
        [Description("0.5")]
        Half,
        [Description("1.0")]
        One,
        [Description("1.5")]
        OneAndAHalf,
        [Description("2.0")]
        Two,
    }
}
