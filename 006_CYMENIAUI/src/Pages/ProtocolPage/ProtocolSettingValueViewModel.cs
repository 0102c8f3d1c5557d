/*
 * Holds one selectable option of a protocol setting: a display label, a boxed value and the
 * setting view model that owns it.
 */
using System;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.UI.Pages.ProtocolPage
{
    public class ProtocolSettingValueViewModel : BaseObservableObject
    {
        private object _value;

        public ProtocolSettingValueViewModel(IProtocolSettingViewModel owner, String label, object val)
        {
            Owner = owner;
            Label = label;
            Value = val;
        }


        public IProtocolSettingViewModel Owner { get; }

        public String Label { get; }

        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (SetProperty(ref _value, value))
                {
                    // The model receives a changed value only for ProtocolSettingViewModel owners
                    // and only if this option is the owner's current selection, because
                    // UpdateSelectedValue writes whichever option the owner has selected.
                    if (Owner is ProtocolSettingViewModel owner)
                        owner.UpdateSelectedValue();
                }
            }
        }

        public override String ToString()
        {
            return Label ?? base.ToString();
        }
    }
}
