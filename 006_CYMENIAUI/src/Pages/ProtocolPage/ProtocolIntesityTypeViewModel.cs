/*
 * Offers the choice of the measure that a protocol plan's intensity targets use, wattage or speed,
 * each option wrapping a ProtocolIntensityType. The first choice mirrors the plan's intensity
 * type, and a plan with neither leaves Value null. Picking the other option does not change the
 * plan in place but asks the parent ProtocolSettingsPageModel to rebuild it with the new intensity
 * type and the same sub type, which also replaces this view model and the plan's other setting
 * view models.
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
    public class ProtocolIntesityTypeViewModel : BaseObservableObject, IProtocolSettingViewModel
    {
        private readonly ProtocolSettingsPageModel _parentVM;
        private readonly IProtocolPlan _plan;
        private ProtocolSettingValueViewModel _value;

        public ProtocolIntesityTypeViewModel(ProtocolSettingsPageModel parentVM, IProtocolPlan plan)
        {
            _parentVM = parentVM;
            _plan = plan;

            GroupName = "Test";
            Label = "Performance Measure";
            UnitsLabel = "";
            Description = "";
            HelpInfo = "the measurement used for target intensity. Use wattage for power targets e.g cycling and speed for running";

            var list = new List<ProtocolSettingValueViewModel>();
            list.Add(new ProtocolSettingValueViewModel(this, "Wattage", ProtocolIntensityType.Wattage));
            list.Add(new ProtocolSettingValueViewModel(this, "Speed", ProtocolIntensityType.Speed));
            // Both initial assignments match the plan's own intensity type, so they never trigger
            // a rebuild.
            if (_plan.IntensityType == ProtocolIntensityType.Wattage)
                Value = list[0];
            if (_plan.IntensityType == ProtocolIntensityType.Speed)
                Value = list[1];
            Items = list;
        }

        public String GroupName { get; }
        public String Label { get; }
        public String Description { get; }

        public String UnitsLabel { get; }
        public String HelpInfo { get; }

        public IList Items { get; }

        public ProtocolSettingValueViewModel Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    if (_value != null)
                    {
                        // The cast holds because both options were built with
                        // ProtocolIntensityType values.
                        var intensType = (ProtocolIntensityType)_value.Value;
                        if (_plan.IntensityType != intensType)
                        {
                            // Example: on a Wattage plan, choosing Speed calls
                            // ResetProtocolPlan(Speed, plan.SubType).
                            _parentVM.ResetProtocolPlan(intensType, _plan.SubType);
                        }
                    }

                    RaisePropertyChanged();
                }
            }
        }
    }
}
