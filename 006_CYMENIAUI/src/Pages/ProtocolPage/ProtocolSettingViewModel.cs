/*
 * Edits one numeric setting of a protocol phase. The model stores its value in an internal
 * measurement unit, while labels, the option list and matching use a display unit; both units are
 * chosen from the plan's intensity type and the setting type. SetupSettingValues builds the
 * options from the fixed values of ProtocolSettingValues and selects one, and each selection is
 * converted back to the internal unit and written into the model through UpdateSelectedValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;
using CYMENIA.IO;

namespace CYMENIA.UI.Pages.ProtocolPage
{
    public class ProtocolSettingViewModel : BaseObservableObject, IProtocolSettingViewModel
    {
        #region Members
        protected readonly IProtocolPlan _plan;
        protected readonly IProtocolPhase _phase;
        protected readonly IProtocolSetting _model;
        protected ProtocolSettingValueViewModel _value;

        protected ProtocolSettingValueRange _valueRange;
        protected readonly MeasurementUnit _internalUnit;
        protected readonly MeasurementUnit _displayUnit;
        #endregion

        #region ctor
        public ProtocolSettingViewModel(IProtocolPlan plan, IProtocolPhase phase, IProtocolSetting model)
        {
            _plan = plan;
            _phase = phase;
            _model = model;
            _internalUnit = DisplayMeasurementUnitHelper.GetInternalMeasurementUnit(_plan.IntensityType, _model.Type);
            _displayUnit = DisplayMeasurementUnitHelper.GetDisplayMeasurementUnit(_plan.IntensityType, _model.Type);

            GroupName = ProtocolHelper.GetPhaseTitle(_phase.PhaseType);
            Label = ProtocolHelper.GetSettingTitle(_plan.IntensityType, _phase.PhaseType, _model.Type);
            HelpInfo = ProtocolHelper.GetSettingHelpInfo(_plan.IntensityType, _phase.PhaseType, _model.Type);
            // UnitsLabel must be set before SetupSettingValues, which puts it into every option
            // label.
            UnitsLabel = MeasurementUnitNames.GetShortLabel(_displayUnit);

            SetupSettingValues();
        }

        private void SetupSettingValues()
        {
            var list = new List<ProtocolSettingValueViewModel>();
            // The stored value is converted once to the display unit, for matching and for the
            // fallback entry used when it matches no fixed value.
            float minMaxVal = MeasurementUnitConverter.Convert(_internalUnit, _displayUnit, _model.Value);
            // The range is kept in a field so ProtocolSettingMinMaxViewModel can read its bounds
            // after this constructor.
            _valueRange = ProtocolSettingValues.GetSettingValues(_plan.IntensityType, _model.Type);
            if (_valueRange.Values != null)
            {
                foreach (float d in _valueRange.Values)
                {
                    var vm = new ProtocolSettingValueViewModel(this, string.Format("{0} {1}", d, UnitsLabel), d);
                    list.Add(vm);
                    // Matching uses the display-unit value against the listed values, which are
                    // in the display unit.
                    if (MathUtil.FloatEquals(minMaxVal, d))
                    {
                        // Example: with fixed values 1 and 2 and a stored value converting to 2,
                        // the second entry is selected; if several values match, the last one
                        // wins.
                        Value = vm;
                    }
                }
            }

            // Example: a stored value converting to 1.5 matches neither 1 nor 2, so a third entry
            // labelled 1.5 plus the unit label is appended and selected; with no fixed values at
            // all this entry is the only one.
            if (Value == null)
            {
                // Its a min max value or a value which was entered in another unit
                Value = new ProtocolSettingValueViewModel(this, string.Format("{0} {1}", minMaxVal, UnitsLabel), minMaxVal);
                list.Add(Value);
            }
            Items = list;
        }

        #endregion

        #region Properties
        public IProtocolSetting Model { get => _model; }
        public IProtocolPhase Phase { get => _phase; }
        public IProtocolSetting Setting { get => _model; }
        public String GroupName { get; }
        public String Label { get; }
        public String UnitsLabel { get; }
        public String HelpInfo { get; }
        public IList Items { get; private set; }

        public ProtocolSettingValueViewModel Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (SetProperty(ref _value, value))
                {
                    UpdateSelectedValue();
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs on every selection change, including the one made during setup, so building the
        /// view model already writes the chosen value back into the model after a
        /// display-to-internal conversion. The cast assumes a boxed float, which holds for every
        /// option this class creates.
        /// </summary>
        public void UpdateSelectedValue()
        {
            if (_value != null)
            {
                var val = (float)_value.Value;
                val = MeasurementUnitConverter.Convert(_displayUnit, _internalUnit, val);
                _model.Value = val;
            }
        }
    }
}
