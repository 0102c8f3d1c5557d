/*
 * Picks a background color for a protocol phase. Test and resting measurement phases get
 * WhiteHalfSmoke; settle-in, warm-up and cool-down get VmBackgroundColor. Any other phase type is
 * Transparent.
 */
using System.Runtime.CompilerServices;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Plot;

namespace CYMENIA.Common.Data.TypeExtensions
{
    public static class ProtocolPhaseColors
    {
        public static RGBAColor Color(this ProtocolPhaseType type)
        {
            switch(type)
            {
                case ProtocolPhaseType.StepTest:
                case ProtocolPhaseType.IntervalTest:
                case ProtocolPhaseType.FiveOneFiveTest:
                case ProtocolPhaseType.RestingMeasurement:
                    return RGBAColors.WhiteHalfSmoke;
                
                case ProtocolPhaseType.RestingSettleIn:
                case ProtocolPhaseType.WarmUp:
                case ProtocolPhaseType.CoolDown:
                    return RGBAColors.VmBackgroundColor;
            }

            return RGBAColors.Transparent;
        }

    }
}
