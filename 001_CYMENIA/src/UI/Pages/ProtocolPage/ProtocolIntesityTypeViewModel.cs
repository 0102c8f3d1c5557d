/*
 * Offers the plan's intensity type, wattage or speed, as a two-choice setting. Picking a different
 * one changes the plan, reloads its default values for the current athlete's weight, and makes the
 * parent page model rebuild every setting view model, this one included.
 */
using System.Collections;
using System.Collections.Generic;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Data;
using CYMENIA.Data.Protocols;
using CYMENIA.Util;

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
			var dict = new List<ProtocolSettingValueViewModel>();
			dict.Add(new ProtocolSettingValueViewModel(this, "Wattage", ProtocolIntensityType.Wattage));
			dict.Add(new ProtocolSettingValueViewModel(this, "Speed", ProtocolIntensityType.Speed));

			// The initial item is chosen through the setter and matches the plan's type, so no
			// rebuild runs. _plan must already be set because the setter reads it. If the type is
			// neither of the two, Value stays null.
			if (_plan.IntensityType == ProtocolIntensityType.Wattage)
			{
				Value = dict[0];
			}
			if (_plan.IntensityType == ProtocolIntensityType.Speed)
			{
				Value = dict[1];
			}


			Items = dict;
		}

		public string GroupName { get; }
		public string Label { get; }
		public string Description { get; }
		public string UnitsLabel { get; }

		public IList Items { get; }

		public ProtocolSettingValueViewModel Value
		{
			get => _value;
			set
			{
				if (_value != value)
				{
					_value = value;
					if (value != null)
					{
						// Item values here are boxed ProtocolIntensityType, so this unboxing
						// holds.
						ProtocolIntensityType? newValue = (ProtocolIntensityType)_value.Value;
						if (_plan.IntensityType != newValue.Value)
						{
							var profileManager = DefaultServiceLocator.Get<AthleteProfileManager>();

							var pm = DefaultServiceLocator.Get<IProtocolPlanFactory>();
							pm.SetIntensityType(_plan, newValue.Value);
							pm.AssignDefaultValues(_plan, profileManager.Current.Weight);
							// The rebuild replaces this view model in the parent's lists.
							_parentVM.CreateSettingsViewModels();
						}
					}
					RaisePropertyChanged("Value");
				}
			}
		}
	}
}
