/*
 * One selectable choice of a setting, holding its label and value; a changed value is pushed to an
 * owning ProtocolSettingViewModel so it reaches the model.
 */
using CYMENIA.BaseTypes;

namespace CYMENIA.UI.Pages.ProtocolPage
{
	public class ProtocolSettingValueViewModel : BaseObservableObject
	{
		private IProtocolSettingViewModel _owner;
		private object _value;

		public ProtocolSettingValueViewModel(IProtocolSettingViewModel owner, string label, object val)
		{
			_owner = owner;
			Label = label;
			Value = val;
		}

		public string Label { get; }

		public object Value
		{
			get => _value;
			set
			{
				if (SetProperty(ref _value, value))
				{
					// UpdateSelectedValue writes the owner's currently selected item, which is not
					// necessarily this one.
					if (_owner is ProtocolSettingViewModel castedOwner)
					{
						castedOwner.UpdateSelectedValue();
					}
				}
			}
		}

		public override string ToString()
		{
			// Without a label, this falls back to the type name.
			return Label ?? base.ToString();
		}
	}
}
