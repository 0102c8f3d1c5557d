/*
 * Presents one setting of a protocol phase as a list of choices in display units, while the
 * model's value stays in internal units. The constructor converts the model value to display
 * units, builds one choice per predefined value and selects the matching one, or adds a choice for
 * the model value when none matches. Each selection change converts the value back and writes it
 * to the model.
 */
using System.Collections;
using System.Collections.Generic;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;
using CYMENIA.Data.Protocols;
using CYMENIA.IO;

namespace CYMENIA.UI.Pages.ProtocolPage
{
    public class ProtocolSettingViewModel : BaseObservableObject, IProtocolSettingViewModel
    {
        protected readonly IProtocolPlan _plan;
        protected readonly IProtocolPhase _phase;
        protected readonly IProtocolSetting _model;
        protected ProtocolSettingValueViewModel _value;
        protected ProtocolSettingValueRange _valueRange;

        protected readonly MeasurementUnit _internalUnit;
        protected readonly MeasurementUnit _displayUnit;

        public ProtocolSettingViewModel(IProtocolPlan plan, IProtocolPhase phase, IProtocolSetting model)
        {
            _plan = plan;
            _phase = phase;
            _model = model;

            // Both units depend on the plan's intensity type and the setting type; when they
            // differ, values are converted on the way in and on the way out.
            _internalUnit = DisplayMeasurementUnitHelper.GetInternalMeasurementUnit(_plan.IntensityType, _model.Type);
            _displayUnit = DisplayMeasurementUnitHelper.GetDisplayMeasurementUnit(_plan.IntensityType, _model.Type);

            GroupName = ProtocolHelper.GetPhaseTitle(phase.PhaseType);
            Label = ProtocolHelper.GetSettingTitle(_plan.IntensityType, _phase.PhaseType, _model.Type);
            UnitsLabel = _displayUnit.GetShortLabel();

            var dict = new List<ProtocolSettingValueViewModel>();

            _valueRange = ProtocolHelper.GetSettingValues(_plan.IntensityType, _model.Type);

            var displayModelValue = _internalUnit != _displayUnit
                ? MeasurementUnitConverter.Convert(_internalUnit, _displayUnit, _model.Value)
                : _model.Value;

            if (_valueRange.Values != null)
            {
                foreach (float item in _valueRange.Values)
                {
                    var xvm = new ProtocolSettingValueViewModel(this, $"{item} {UnitsLabel}", item);
                    dict.Add(xvm);
                    // If several values match, the last one stays selected. Selecting also writes
                    // the value back to the model through UpdateSelectedValue.
                    if (MathUtil.FloatEquals(displayModelValue, item))
                        Value = xvm;
                }
            }

            // With no list, or with a model value not in the list, the model value itself becomes
            // an extra, selected choice. For example, a model value of 105 against a list of 100
            // and 110 yields three items with 105 selected.
            if (Value == null)
            {
                Value = new ProtocolSettingValueViewModel(this, $"{displayModelValue} {UnitsLabel}", displayModelValue);
                dict.Add(Value);
            }

            Items = dict;
        }

        public IProtocolSetting Model => _model;

        public IProtocolPhase Phase => _phase;

        public IProtocolSetting Setting => _model;

        public string GroupName {get;}
        public string Label { get; }
        public string UnitsLabel { get; }

        public IList Items { get; }

        public ProtocolSettingValueViewModel Value
        {
            get => _value;
            set
            {
                if (SetProperty(ref _value, value))
                {
                    UpdateSelectedValue();
                }
            }
        }

        public void UpdateSelectedValue()
        {
            if (_value != null)
            {
                // Item values owned by this class are boxed floats, so this unboxing holds.
                var value = (float)_value.Value;
                if (_internalUnit != _displayUnit)
                {
                    value = MeasurementUnitConverter.Convert(_displayUnit, _internalUnit, value);
                }

                _model.Value = value;
            }
        }
    }
}
