/*
 * Gives the user-facing name of a protocol phase type. StepTest shares the default branch, so
 * IntervalTest, FiveOneFiveTest and any unlisted type also read "Test".
 */
using System.Runtime.CompilerServices;
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.Common.Data.TypeExtensions
{
    public static class ProtocolPhaseNames
    {
        public static string DisplayName(this ProtocolPhaseType type)
        {
            switch(type)
            {
                case ProtocolPhaseType.WarmUp:
                    return "Warm-Up";

                case ProtocolPhaseType.CoolDown:
                    return "Cool-Down";

                case ProtocolPhaseType.RestingSettleIn:
                    return "Settle-in";

                case ProtocolPhaseType.RestingMeasurement:
                    return "Measurement";

                case ProtocolPhaseType.StepTest:
                default:
                    return "Test";
            }
        }
    }
}
