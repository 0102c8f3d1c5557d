/*
 * Setting view model for a value typed within a range instead of picked from fixed values,
 * exposing the range's bounds and decimal count.
 */
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.IO;

namespace CYMENIA.UI.Pages.ProtocolPage
{
    public class ProtocolSettingMinMaxViewModel : ProtocolSettingViewModel
    {
        public ProtocolSettingMinMaxViewModel(IProtocolPlan plan, IProtocolPhase phase, IProtocolSetting model) : base(plan, phase, model)
        {
            // _valueRange is already filled because the base constructor ran SetupSettingValues.
            MinValue = _valueRange.Min;
            MaxValue = _valueRange.Max;
            Decimals = _valueRange.ValueDecimals;
        }

        public float MinValue { get; }
        public float MaxValue { get; }
        public int Decimals { get; }
    }
}
