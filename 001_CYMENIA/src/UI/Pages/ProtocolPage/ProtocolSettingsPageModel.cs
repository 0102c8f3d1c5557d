/*
 * Page model for a protocol plan's settings screen. It groups setting view models by phase for a
 * grouped list and forwards the Next command to the start-recording page model.
 * CreateSettingsViewModels runs in the constructor and again whenever the intensity-type choice
 * changes the plan, each time replacing both the flat and the grouped lists with new objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.Data.Protocols;
using CYMENIA.IO;
using CYMENIA.Threading;
using CYMENIA.UI.Pages.RecordPage.StartRecording;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ProtocolPage
{
	public class ProtocolSettingsPageModel : PageViewModel<object>
	{
		private readonly StartRecordingPageModel _parentVM;
		private readonly IProtocolPlan _plan;
		private List<IProtocolSettingViewModel> _settingsVM;
		private IEnumerable _settingsGrouped;

		public event EventHandler SettingsChanged;

		public ProtocolSettingsPageModel(StartRecordingPageModel parentVM, IProtocolPlan plan)
			: base(null)
		{
			_parentVM = parentVM;
			_plan = plan;

			_settingsVM = new List<IProtocolSettingViewModel>();

			NextCommand = new BaseCommand(OnNextCommand);

			Title = ProtocolHelper.GetPlanTitle(_plan.Type) + " Settings";
			CreateSettingsViewModels();
		}

		public IBaseCommand NextCommand { get; }

		public List<IProtocolSettingViewModel> Settings => _settingsVM;

		public IEnumerable SettingsGrouped
		{
			get => _settingsGrouped;
			set
			{
				if (_settingsGrouped != value)
				{
					_settingsGrouped = value;
					RaisePropertyChanged("SettingsGrouped");
				}
			}
		}

		public IProtocolPlan ProtocolPlan => _plan;

		private void OnNextCommand()
		{
			// The task is started without being awaited.
			_parentVM.NextAsync().Forget();
		}

		internal void CreateSettingsViewModels()
		{
			var groups = new ObservableCollection<Grouping<string, IProtocolSettingViewModel>>();
			_settingsVM = new List<IProtocolSettingViewModel>();

			// Resting plans get no intensity choice; other plans get it as a first group with an
			// empty key.
			if (_plan.Type != ProtocolPlanType.Resting)
			{
				var lst = new List<IProtocolSettingViewModel>();
				var vm = new ProtocolIntesityTypeViewModel(this, _plan);
				_settingsVM.Add(vm);
				lst.Add(vm);

				groups.Add(new Grouping<string, IProtocolSettingViewModel>("", lst));
			}

			foreach (var phase in _plan.Phases)
			{
				var lst = new List<IProtocolSettingViewModel>();

				foreach (var setting in CreateSettingsFor(_plan, phase))
				{
					// Hidden settings are built but left out of both lists, and a phase with no
					// visible settings gets no group.
					if (ProtocolHelper.IsUserVisible(phase.PhaseType, setting.Model.Type))
					{
						_settingsVM.Add(setting);
						lst.Add(setting);
					}
				}

				if (lst.Count > 0)
				{
					var title = ProtocolHelper.GetPhaseTitle(phase.PhaseType);
					groups.Add(new Grouping<string, IProtocolSettingViewModel>(title, lst));
				}
			}

			// Settings is raised and SettingsChanged fired before SettingsGrouped is assigned. The
			// new collection always differs from the old one, so the setter always notifies.
			RaisePropertyChanged("Settings");
			SettingsChanged?.Invoke(this, EventArgs.Empty);
			SettingsGrouped = groups;
		}

		private List<ProtocolSettingViewModel> CreateSettingsFor(IProtocolPlan plan, IProtocolPhase phase)
		{
			var lst = new List<ProtocolSettingViewModel>();

			foreach (var setting in phase.Settings)
			{
				var settingValues = ProtocolHelper.GetSettingValues(plan.IntensityType, setting.Type);

				// A setting with no value list gets the min/max view model; one with a list gets
				// the list view model.
				if (settingValues.Values == null || settingValues.Values.Length < 0)
				{
					lst.Add(new ProtocolSettingMinMaxViewModel(plan, phase, setting));
				}
				else
				{
					lst.Add(new ProtocolSettingViewModel(plan, phase, setting));
				}
			}

			return lst;
		}
	}
}
