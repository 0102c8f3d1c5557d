/*
 * Offers a Yes/No choice of whether a protocol plan carries an incline target, each option
 * wrapping a ProtocolPlanSubType: Yes is Incline and No is None. A new choice is not written into
 * the plan: when its sub type differs from the plan's, the parent ProtocolSettingsPageModel
 * rebuilds the plan with the same intensity type and the new sub type, which also replaces this
 * view model and its siblings. Bruce and BruceMod plans take no change through this view model.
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
    public class ProtocolHasInclineViewModel : BaseObservableObject, IProtocolSettingViewModel
    {
        private readonly ProtocolSettingsPageModel _parentVM;
        private readonly IProtocolPlan _plan;
        private ProtocolSettingValueViewModel _value;

        public ProtocolHasInclineViewModel(ProtocolSettingsPageModel parentVM, IProtocolPlan plan)
        {
            _parentVM = parentVM;
            _plan = plan;

            GroupName = "Test";
            Label = "Include Incline Value";
            UnitsLabel = "";
            Description = "";
            HelpInfo = "include an incline target value. Useful for protocols that combine intensity and incline e.g Bruce Protocol.";

            var list = new List<ProtocolSettingValueViewModel>();
            list.Add(new ProtocolSettingValueViewModel(this, "Yes", ProtocolPlanSubType.Incline));
            list.Add(new ProtocolSettingValueViewModel(this, "No", ProtocolPlanSubType.None));

            // Yes is requested for Incline, Bruce and BruceMod plans and No for all others; for
            // Bruce and BruceMod the setter's guard leaves Value null. A None plan landing on No
            // or an Incline plan landing on Yes matches the plan, so neither triggers a rebuild.
            if (_plan.SubType == ProtocolPlanSubType.Incline || _plan.SubType == ProtocolPlanSubType.BruceMod || _plan.SubType == ProtocolPlanSubType.Bruce)
                Value = list[0];
            else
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
                    // Can only have incline value for non-submaximal
                    if (_plan.SubType != ProtocolPlanSubType.BruceMod && _plan.SubType != ProtocolPlanSubType.Bruce)
                    {
                        _value = value;
                        if (_value != null)
                        {
                            var subType = (ProtocolPlanSubType)_value.Value;
                            if (_plan.SubType != subType)
                            {
                                // Example: choosing No on an Incline plan calls
                                // ResetProtocolPlan(plan.IntensityType, None).
                                _parentVM.ResetProtocolPlan(_plan.IntensityType, subType);
                            }
                        }
                    }
                    // Raised whenever the requested value differs, even when the Bruce guard above
                    // left the selection unchanged.
                    RaisePropertyChanged();
                }
            }
        }
    }
}
