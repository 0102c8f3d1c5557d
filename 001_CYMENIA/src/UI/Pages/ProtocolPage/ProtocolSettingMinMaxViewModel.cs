/*
 * A setting edited within a numeric range instead of chosen from a list; it copies the bounds and
 * decimals from _valueRange, which the base constructor has already filled.
 */
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.UI.Pages.ProtocolPage
{
	public class ProtocolSettingMinMaxViewModel : ProtocolSettingViewModel
    {
        public ProtocolSettingMinMaxViewModel(IProtocolPlan plan, IProtocolPhase phase, IProtocolSetting model) : base(plan, phase, model)
        {
			MinValue = _valueRange.Min;
			MaxValue = _valueRange.Max;
			Decimals = _valueRange.ValueDecimals;
		}

        public float MinValue { get; }
        public float MaxValue { get; }
        public int Decimals { get; }
    }
}
