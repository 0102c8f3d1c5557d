/*
 * Drives the protocol settings step of the start-recording wizard: it turns the protocol chosen on
 * the ProtocolSelectionPageModel into an IProtocolPlan and exposes its editable settings as view
 * models, flat in Settings and grouped in SettingsGrouped. Showing the step calls
 * ResetProtocolPlan, which reuses the current plan or builds one through CreateProtocolPlan. Each
 * assignment of ProtocolPlan rebuilds all setting view models through CreateSettingsViewModels.
 * The intensity and incline choices call ResetProtocolPlan back, replacing the plan and every view
 * model. Leaving the step saves a custom plan to the configuration, and going back discards the
 * plan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.Data.Protocols;
using CYMENIA.IO;
using CYMENIA.UI.Controls.Wizard.ViewModels;
using CYMENIA.UI.Pages.RecordPage.StartRecording;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ProtocolPage
{
    /// <summary>
    /// Converter taking the selected item and returning the text which has to be shown
    /// </summary>
    public class SelectItemConverter : IValueConverter
    {
        /// <summary>
        /// A null selection shows as empty text; other values use ToString, which for
        /// ProtocolSettingValueViewModel is its label.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return String.Empty;
            return value.ToString();
        }
        /// <summary>
        /// Throws, so the converter only serves bindings that never write back.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ProtocolSettingsPageModel : BaseStartRecordingPageModel
    {
        #region Members

        private IProtocolPlan _plan;
        private ProtocolSelectionPageModel _selectionPageModel;
        /// <summary>
        /// Flat list of every setting view model of the current plan; replaced, not cleared, on
        /// each rebuild.
        /// </summary>
        private List<IProtocolSettingViewModel> _settingsVM;
        private IEnumerable _settingsGrouped;
        #endregion

        #region Events
        /// <summary>
        /// Raised after each rebuild of the setting view models, before SettingsGrouped receives
        /// the new groups.
        /// </summary>
        public event EventHandler SettingsChanged;

        #endregion

        #region ctor
        public ProtocolSettingsPageModel(ProtocolSelectionPageModel selectionPageModel) : base("Settings")
        {
            _selectionPageModel = selectionPageModel;
            _settingsVM = new List<IProtocolSettingViewModel>();

            ResetToDefaultsCommand = new AsyncCommand(OnResetToDefaults);
        }
        #endregion

        #region Properties
        public IBaseCommand ResetToDefaultsCommand { get; }
        public bool IsCustomProtocol => _selectionPageModel.SelectedIsCustomProtocol;

        public String ProtocolName
        {
            get
            {
                // Without a plan the name reads as empty and assignments are ignored;
                // ProtocolDescription behaves the same way.
                if (ProtocolPlan == null)
                    return String.Empty;
                return ProtocolPlan.Name;
            }
            set
            {
                if (ProtocolPlan != null)
                {
                    ProtocolPlan.Name = value;
                    RaisePropertyChanged();
                }
            }
        }

        public String ProtocolDescription
        {
            get
            {
                if (ProtocolPlan == null)
                    return String.Empty;
                return ProtocolPlan.Description;
            }
            set
            {
                if (ProtocolPlan != null)
                {
                    ProtocolPlan.Description = value;
                    RaisePropertyChanged();
                }
            }
        }
        public List<IProtocolSettingViewModel> Settings
        {
            get
            {
                return _settingsVM;
            }
        }

        public IEnumerable SettingsGrouped
        {
            get
            {
                return _settingsGrouped;
            }

            set
            {
                if (_settingsGrouped != value)
                {
                    _settingsGrouped = value;
                    RaisePropertyChanged();
                }
            }
        }

        public IProtocolPlan ProtocolPlan 
        { 
            get
            { 
                return _plan;
            }
            private set
            {
                // There is no equality check: every assignment, even of the same plan, empties
                // Settings and, for a non-null plan, sets Title and rebuilds all setting view
                // models. Assigning null leaves SettingsGrouped at its old groups.
                _plan = value;
                _settingsVM = new List<IProtocolSettingViewModel>();
                if (_plan != null)
                {
                    Title = ProtocolHelper.GetPlanTitle(_plan);
                    CreateSettingsViewModels();
                }
                RaisePropertyChanged();
                // Name and description are read through the plan, so they change with it.
                RaisePropertyChanged(nameof(ProtocolName));
                RaisePropertyChanged(nameof(ProtocolDescription));
            }
        }
        #endregion

        #region Eventhandler

        public async override Task<bool> PrepareToShowAsync(WizardViewModel wizardViewModel)
        {
            // The step is shown only if a plan exists and, for built-in protocols, has at least
            // one setting view model; a custom protocol may show with none.
            if (!await base.PrepareToShowAsync(wizardViewModel))
                return false;
            ResetProtocolPlan();

            if (ProtocolPlan == null)
            {
                // Should no be possible
                return false;
            }

            if (!IsCustomProtocol)
            {
                if (Settings == null || Settings.Count == 0)
                    return false;
            }
            return true;
        }

        public async override Task<bool> PrepareToHideAsync(bool navigateBack)
        {
            // Saving comes before the plan is cleared below, since it needs the plan.
            if (ProtocolPlan != null && IsCustomProtocol)
            {
                // We need to update the custom protocol in the configuration settings
                ConfigurationManager.Current.UpdateCustomProtocolPlan(_selectionPageModel.SelectedCustomProtocolId, ProtocolPlan);
                await ConfigurationManager.SaveAsync();
            }

            // Going back drops the plan, so the next PrepareToShowAsync finds none and builds a
            // fresh one.
            if (navigateBack)
                ProtocolPlan = null;

            return await base.PrepareToHideAsync(navigateBack);
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            // Clearing ProtocolPlan empties Settings but not SettingsGrouped, hence the separate
            // reset.
            ProtocolPlan = null;
            SettingsGrouped = null;
            _settingsVM = null;
            _selectionPageModel = null;
        }

        #endregion

        #region Public
        /// <summary>
        /// The arguments name the intensity type or sub type a caller wants; a null sub type falls
        /// back to the selection's. A plan that still fits is kept and reassigned only to rebuild
        /// its view models. Example: on a Wattage plan, ResetProtocolPlan(Speed, plan.SubType)
        /// differs in intensity and calls CreateProtocolPlan(Selected, plan.SubType, Speed).
        /// </summary>
        public void ResetProtocolPlan(ProtocolIntensityType? intensityType = null, ProtocolPlanSubType? subType = null)
        {
            var plan = ProtocolPlan;
            // A new plan is needed when there is none, the protocol is custom, the plan's type or
            // sub type differs from the selection, or a requested value differs from the plan.
            // Once the incline choice has moved the plan's sub type away from SelectedSubType, a
            // later call without arguments also builds a new plan from the selection's sub type.
            if (plan == null || IsCustomProtocol || plan.Type != _selectionPageModel.Selected || plan.SubType != _selectionPageModel.SelectedSubType ||
                ((intensityType.HasValue && plan.IntensityType != intensityType.Value) || (subType.HasValue && plan.SubType != subType.Value)))
            {
                // Create a new plan only if we can't use the current one
                ProtocolPlan = CreateProtocolPlan(_selectionPageModel.Selected, subType ?? _selectionPageModel.SelectedSubType, intensityType);
                // A built-in selection of type None yields no plan, so the step will not show;
                // custom protocols keep such a plan.
                if (ProtocolPlan != null && ProtocolPlan.Type == ProtocolPlanType.None && !IsCustomProtocol)
                {
                    ProtocolPlan = null;
                    return;
                }
            }
            else
            {
                // We need to reset the protocol view model as we have replaed collection
                ProtocolPlan = null;
                ProtocolPlan = plan;
            }
        }

        private async Task OnResetToDefaults()
        {
            var answer = await UIHelper.ShowAlertAsync("Reset Values", "Are you sure you want to reset current protocol values to defaults?", "Yes", null, "No", false);
            // Any answer other than the exact string "Yes" cancels.
            if (answer != "Yes")
                return;

            var athleteProfileManager = DefaultServiceLocator.Get<AthleteProfileManager>();
            var planFactory = DefaultServiceLocator.Get<IProtocolPlanFactory>();
            var athlete = athleteProfileManager.Current;
            var plan = ProtocolPlan;
            // Defaults are derived from the current athlete's weight, so without an athlete or a
            // plan nothing is reset.
            if (plan == null || athlete == null)
                return;

            planFactory.AssignDefaultValues(plan, athlete.Weight);
            // AssignDefaultValues changed the plan in place; reassigning it rebuilds the setting
            // view models so they read the new values, and the null step makes listeners of
            // ProtocolPlan see it change.
            ProtocolPlan = null;
            ProtocolPlan = plan;
        }
        #endregion

        #region Private
        /// <summary>
        /// Returns a plan for the five types listed below and null for any other type. Custom
        /// protocols start from their stored plan; otherwise values come from the last used plan
        /// the configuration returns for the type and athlete when it matches, then from
        /// athlete-based defaults, and failing both the bare factory plan is used.
        /// </summary>
        private IProtocolPlan CreateProtocolPlan(ProtocolPlanType type, ProtocolPlanSubType? subType, ProtocolIntensityType? intensityType)
        {
            bool hasIntensitiyTypeSubType = false;
            if (type == ProtocolPlanType.StepTest)
            {
                // Bruce and BruceMod step tests default to speed when no intensity type is asked
                // for.
                if (subType.HasValue && (subType.Value == ProtocolPlanSubType.Bruce || subType.Value == ProtocolPlanSubType.BruceMod))
                {
                    if (!intensityType.HasValue)
                    {
                        intensityType = ProtocolIntensityType.Speed;
                    }
                }
                // Only a step test at speed keeps the requested sub type when a fresh plan is
                // created; other fresh plans get None. Example: StepTest with Bruce and no
                // intensity becomes Speed, so the flag is true and Create(StepTest, Bruce) is
                // used; StepTest with Incline at Wattage gets a false flag and sub type None.
                hasIntensitiyTypeSubType = intensityType.HasValue && intensityType.Value == ProtocolIntensityType.Speed;
            }
            if (type == ProtocolPlanType.None || type == ProtocolPlanType.StepTest || type == ProtocolPlanType.IntervalTest || type == ProtocolPlanType.RestingTest || type == ProtocolPlanType.FiveOneFiveTest)
            {
                var profileManager = DefaultServiceLocator.Get<AthleteProfileManager>();
                var planFactory = DefaultServiceLocator.Get<IProtocolPlanFactory>();
                var athlete = profileManager.Current;
                IProtocolPlan plan = null;
                if (IsCustomProtocol)
                {
                    // A custom plan is taken from the configuration by the selected id; if none is
                    // found, the code below builds one as for a built-in protocol.
                    plan = ConfigurationManager.Current?.FindCustomProtocolPlan(_selectionPageModel.SelectedCustomProtocolId);
                    if (plan != null)
                    {
                        if (plan.Type == ProtocolPlanType.StepTest)
                        {
                            // Check if we need to change the plan sub type
                            if (subType.HasValue && plan.SubType != subType.Value)
                            {
                                // If plan sub type changes we need to recreate the protocol!
                                var tempPlan = plan;
                                // The factory plan of the new sub type receives the old plan's
                                // name, description and setting values, with the intensity type
                                // set before the values are copied.
                                plan = planFactory.Create(plan.Type, subType.Value);
                                plan.Name = tempPlan.Name;
                                plan.Description = tempPlan.Description;

                                if (intensityType.HasValue)
                                    planFactory.SetIntensityType(plan, intensityType.Value);
                                planFactory.CopySettingsValues(tempPlan, plan);
                            }
                            else if (intensityType.HasValue && plan.IntensityType != intensityType.Value)
                            {
                                // If intensity type changes we need to set default values
                                planFactory.SetIntensityType(plan, intensityType.Value);
                                // Defaults replace the values only when a current athlete exists;
                                // otherwise the plan keeps its values under the new intensity
                                // type.
                                if (athlete != null)
                                    planFactory.AssignDefaultValues(plan, athlete.Weight);
                            }
                            else
                            {
                                // We need to reset the protocol view model as we have replaed collection
                                planFactory.CopySettingsValues(plan, plan);
                            }
                        }
                        else
                        {
                            if (intensityType.HasValue && plan.IntensityType != intensityType.Value)
                            {
                                // If intensity type changes we need to set default values
                                planFactory.SetIntensityType(plan, intensityType.Value);
                                if (athlete != null)
                                    planFactory.AssignDefaultValues(plan, athlete.Weight);
                            }
                        }
                    }

                }

                if (plan == null)
                {
                    if (intensityType.HasValue)
                    {
                        plan = planFactory.Create(type, hasIntensitiyTypeSubType ? subType ?? ProtocolPlanSubType.None : ProtocolPlanSubType.None);
                        planFactory.SetIntensityType(plan, intensityType.Value);
                        var lastUsedPlan = ConfigurationManager.Current?.GetLastUsedProtocolPlan(type, athlete);
                        // Values come from the last used plan only when both its intensity type
                        // and sub type equal the new plan's; otherwise athlete defaults apply, and
                        // with no athlete the factory values stay.
                        if (lastUsedPlan != null && lastUsedPlan.IntensityType == plan.IntensityType && lastUsedPlan.SubType == plan.SubType)
                        {
                            // We have found the plan used previously, use this one
                            planFactory.CopySettingsValues(lastUsedPlan, plan);
                        }
                        else if (athlete != null)
                        {
                            // Use defaults based on athlete profile
                            planFactory.AssignDefaultValues(plan, athlete.Weight);
                        }

                    }
                    else
                    {
                        // Here intensityType is null, so hasIntensitiyTypeSubType is false and a
                        // plan built without a last used match always has sub type None; only a
                        // matching last used plan brings the requested sub type, together with its
                        // own intensity type.
                        var planSubType = subType ?? ProtocolPlanSubType.None;
                        var lastUsedPlan = ConfigurationManager.Current?.GetLastUsedProtocolPlan(type, athlete);
                        if (lastUsedPlan != null && lastUsedPlan.SubType == planSubType)
                        {
                            // We have found a plan of the same sub type, use this one
                            plan = planFactory.Create(type, lastUsedPlan.SubType);
                            planFactory.SetIntensityType(plan, lastUsedPlan.IntensityType);
                            planFactory.CopySettingsValues(lastUsedPlan, plan);
                        }
                        else if (athlete != null)
                        {
                            // Use defaults based on athlete profile
                            plan = planFactory.Create(type, hasIntensitiyTypeSubType ? subType ?? ProtocolPlanSubType.None : ProtocolPlanSubType.None);
                            // Use default for intesity type
                            planFactory.AssignDefaultValues(plan, athlete.Weight);
                        }
                        else
                        {
                            // Create a protocol plan as we have nothing else
                            plan = planFactory.Create(type, hasIntensitiyTypeSubType ? subType ?? ProtocolPlanSubType.None : ProtocolPlanSubType.None);
                        }
                    }


                }

                return plan;
            }
            return null;
        }

        internal void CreateSettingsViewModels()
        {
            // Rebuilds both the flat list and the display groups from _plan. Plan-level choices
            // come first as one group titled after the plan, then each phase adds one group per
            // non-empty setting group.
            var groups = new ObservableCollection<Grouping<String, IProtocolSettingViewModel>>();
            _settingsVM = new List<IProtocolSettingViewModel>();
            if (_plan != null)
            {
                switch(_plan.Type)
                {
                    case ProtocolPlanType.StepTest:
                    case ProtocolPlanType.FiveOneFiveTest:
                    case ProtocolPlanType.IntervalTest: // On VO2 protocols, intensity type and incline is set automatically.
                        {
                            var settings = new List<IProtocolSettingViewModel>();
                            IProtocolSettingViewModel vm = null;
                            // Step tests other than Bruce and BruceMod offer the intensity choice,
                            // plus the incline choice when the plan is at speed or already has an
                            // incline value; Bruce step tests still get the group, but empty.
                            // IntervalTest and FiveOneFiveTest plans offer only the intensity
                            // choice.
                            if (_plan.Type == ProtocolPlanType.StepTest)
                            {
                                if (_plan.SubType != ProtocolPlanSubType.BruceMod && _plan.SubType != ProtocolPlanSubType.Bruce)
                                {
                                    vm = (new ProtocolIntesityTypeViewModel(this, _plan));
                                    _settingsVM.Add(vm);
                                    settings.Add(vm);
                                    if (_plan.IntensityType == ProtocolIntensityType.Speed || _plan.HasInclineValue == true)
                                    {
                                        vm = (new ProtocolHasInclineViewModel(this, _plan));
                                        _settingsVM.Add(vm);
                                        settings.Add(vm);
                                    }
                                }
                            }
                            else
                            {
                                vm = (new ProtocolIntesityTypeViewModel(this, _plan));
                                _settingsVM.Add(vm);
                                settings.Add(vm);
                            }
                            var title = ProtocolHelper.GetPlanTitle(_plan.Type, _plan.SubType);
                            groups.Add(new Grouping<string, IProtocolSettingViewModel>(title, settings));
                            break;
                        }

                    // None and resting plans get no plan-level group; the switch has no default,
                    // so other types get none either.
                    case ProtocolPlanType.None:
                    case ProtocolPlanType.RestingTest:
                        break;
                }

                // Numbering runs across all phases, not per phase.
                int i = 0;
                foreach (var phase in _plan.Phases)
                {
                    var settings = new List<ProtocolSettingViewModel>();
                    foreach (var setting in CreateSettingsFor(_plan, phase))
                    {
                        // Settings hidden from the user are built but land in neither list.
                        if (ProtocolHelper.IsUserVisible(phase.PhaseType, setting.Model.Type))
                        {
                            _settingsVM.Add(setting);
                            settings.Add(setting);
                        }
                    }

                    // Groups follow the declaration order of the ProtocolSettingGroup enum.
                    // Example: with the counter at 1 before, phase title P and group name G, the
                    // title becomes "2. P - G"; an empty group name gives "2. P".
                    foreach (ProtocolSettingValues.ProtocolSettingGroup group in Enum.GetValues(typeof(ProtocolSettingValues.ProtocolSettingGroup)))
                    {
                        var tempSettings = settings.Where(x => ProtocolSettingValues.GetSettingGroup(_plan.Type, _plan.SubType, _plan.IntensityType, x.Model.Type) == group);
                        if (tempSettings.Count() > 0)
                        {
                            ++i;
                            string phaseName = ProtocolHelper.GetPhaseTitle(phase.PhaseType);
                            string groupName = ProtocolSettingValues.GetSettingGroupName(group);
                            var title = $"{i}. {phaseName}{(string.IsNullOrEmpty(groupName) ? "" : " - ")}{groupName}";
                            groups.Add(new Grouping<string, IProtocolSettingViewModel>(title, tempSettings));
                        }
                    }
                }
            }

            // Settings and SettingsChanged are signalled before SettingsGrouped is replaced, so
            // handlers of the event still see the previous groups.
            this.RaisePropertyChanged(nameof(Settings));
            SettingsChanged?.Invoke(this, EventArgs.Empty);
            SettingsGrouped = groups;

        }

        /// <summary>
        /// Settings with no fixed values, null or empty, get a range-edited
        /// ProtocolSettingMinMaxViewModel; the others get a list of fixed values. Visibility is not
        /// checked here.
        /// </summary>
        private List<ProtocolSettingViewModel> CreateSettingsFor(IProtocolPlan plan, IProtocolPhase phase)
        {
            var vms = new List<ProtocolSettingViewModel>();
            foreach (var setting in phase.Settings)
            {
                var valueRange = ProtocolSettingValues.GetSettingValues(plan.IntensityType, setting.Type);
                if (valueRange.Values == null || valueRange.Values.Length == 0)
                {
                    // Must be editable inside a range
                    vms.Add(new ProtocolSettingMinMaxViewModel(plan, phase, setting));
                }
                else
                {
                    vms.Add(new ProtocolSettingViewModel(plan, phase, setting));
                }
            }
            return vms;
        }
        #endregion
    }
}
