/*
 * Backs the protocol choice of the start-recording wizard. Each standard command, and each custom
 * row through SelectCustomProtocol, sets the four selection properties together and then calls
 * GoNext, so later steps read one consistent choice. Custom protocols come from
 * ConfigurationManager.Current, keyed by id. Their rows are CustomProtocolItemViewModel objects
 * that call back into this model with their id. Adding a protocol creates a plan with
 * IProtocolPlanFactory, stores it under a new GUID, saves the configuration and selects it;
 * deleting one removes it from the configuration, saves, then drops the row.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.UI.Pages.RecordPage.StartRecording;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.ProtocolPage
{
    /// <summary>
    /// First start-recording step: holds the chosen protocol (type, sub type or a custom protocol
    /// from the configuration) and moves the wizard on once a choice is made.
    /// </summary>
    public class ProtocolSelectionPageModel : BaseStartRecordingPageModel
    {
        public ProtocolSelectionPageModel() : base("Select Protocol")
        {
            // A tap on a protocol is the step's Next.
            IsNextVisible = false;
            // Until a command runs, the choice reads as no protocol and not custom.
            Selected = ProtocolPlanType.None;
            SelectedSubType = ProtocolPlanSubType.None;
            SelectStepTestCommand = new BaseCommand(() => SetProtocolType(ProtocolPlanType.StepTest));
            SelectRestingTestCommand = new BaseCommand(() => SetProtocolType(ProtocolPlanType.RestingTest));
            // The Bruce and modified Bruce commands both choose a step test and differ only in the
            // sub type.
            SelectBruceProtocolCommand = new BaseCommand(() => SetProtocolType(ProtocolPlanType.StepTest, ProtocolPlanSubType.Bruce));
            SelectModifiedBruceProtocolCommand = new BaseCommand(() => SetProtocolType(ProtocolPlanType.StepTest, ProtocolPlanSubType.BruceMod));
            SelectIntervalTestCommand = new BaseCommand(() => SetProtocolType(ProtocolPlanType.IntervalTest));
            SelectFiveOneFiveTestCommand = new BaseCommand(() => SetProtocolType(ProtocolPlanType.FiveOneFiveTest));
            // Choosing no protocol still calls GoNext, so a free session also moves the wizard on.
            SelectNoProtocolCommand = new BaseCommand(() => SetProtocolType(ProtocolPlanType.None));
            AddProtocolCommand = new AsyncCommand(AddProtocolAsync);
            CustomProtocols = new ObservableCollection<CustomProtocolItemViewModel>();
            // The list is filled once here; within this class only adding and deleting change it
            // afterwards.
            LoadCustomProtocols();
        }

        public ProtocolPlanType Selected { get; private set; }
        public ProtocolPlanSubType SelectedSubType { get; private set; }
        public bool SelectedIsCustomProtocol { get; private set; }
        public string SelectedCustomProtocolId { get; private set; }

        public ObservableCollection<CustomProtocolItemViewModel> CustomProtocols { get; }

        public IBaseCommand SelectStepTestCommand { get; }
        public IBaseCommand SelectRestingTestCommand { get; }
        public IBaseCommand SelectBruceProtocolCommand { get; }
        public IBaseCommand SelectModifiedBruceProtocolCommand { get; }
        public IBaseCommand SelectIntervalTestCommand { get; }
        public IBaseCommand SelectFiveOneFiveTestCommand { get; }
        public IBaseCommand SelectNoProtocolCommand { get; }
        public IBaseCommand AddProtocolCommand { get; }

        /// <summary>
        /// Clearing the custom flag and id here keeps a custom protocol chosen earlier from
        /// lingering next to a standard type.
        /// </summary>
        private void SetProtocolType(ProtocolPlanType type, ProtocolPlanSubType subType = ProtocolPlanSubType.None)
        {
            Selected = type;
            SelectedSubType = subType;
            SelectedIsCustomProtocol = false;
            SelectedCustomProtocolId = null;
            GoNext();
        }

        internal void SelectCustomProtocol(string id)
        {
            // With no configuration or an unknown id nothing changes, and the wizard stays on this
            // step.
            var plan = ConfigurationManager.Current?.FindCustomProtocolPlan(id);
            if (plan == null)
                return;
            Selected = plan.Type;
            SelectedSubType = plan.SubType;
            SelectedIsCustomProtocol = true;
            SelectedCustomProtocolId = id;
            GoNext();
        }

        internal async Task ShowProtocolOptionsAsync(string id)
        {
            var item = CustomProtocols.FirstOrDefault(x => x.Id == id);
            if (item == null)
                return;
            var answer = await UIHelper.ShowActionSheetAsync("Delete", "Cancel", item.Name, null);
            // Cancel or a dismissed sheet gives an answer other than Delete, which keeps the
            // protocol.
            if (answer != "Delete")
                return;
            // The entry is removed and saved before the row goes; with no configuration, the save
            // and the row removal still run.
            ConfigurationManager.Current?.CustomProtocolPlans.Remove(id);
            await ConfigurationManager.SaveAsync();
            CustomProtocols.Remove(item);
        }

        /// <summary>
        /// A new custom protocol starts from the chosen standard type with the athlete's defaults
        /// and is opened at once in the settings step, where name and values are edited.
        /// </summary>
        private async Task AddProtocolAsync()
        {
            var configuration = ConfigurationManager.Current;
            if (configuration == null)
                return;

            // The two arrays are parallel: the answer's index in names picks the type, e.g.
            // "Intervals" at index 1 gives IntervalTest.
            string[] names = { "Graded Exercise Test", "Intervals", "5-1-5", "Resting Metabolism Test" };
            ProtocolPlanType[] types = { ProtocolPlanType.StepTest, ProtocolPlanType.IntervalTest, ProtocolPlanType.FiveOneFiveTest, ProtocolPlanType.RestingTest };
            var answer = await UIHelper.ShowActionSheetAsync(null, "Cancel", "Add Protocol", "Start from", names);
            // Cancel or dismissal returns text that is not in names, so IndexOf gives -1 and
            // nothing is added.
            int index = Array.IndexOf(names, answer);
            if (index < 0)
                return;

            var planFactory = DefaultServiceLocator.Get<IProtocolPlanFactory>();
            var plan = planFactory.Create(types[index], ProtocolPlanSubType.None);
            var athlete = DefaultServiceLocator.Get<AthleteProfileManager>().Current;
            // Without a current athlete, the plan keeps the factory's values and gets no
            // weight-based defaults.
            if (athlete != null)
                planFactory.AssignDefaultValues(plan, athlete.Weight);
            // The number counts every listed custom protocol, not only those of this type: with
            // two already listed, choosing 5-1-5 gives "Custom 5-1-5 3".
            plan.Name = $"Custom {names[index]} {CustomProtocols.Count + 1}";

            var id = Guid.NewGuid().ToString();
            // The plan is stored and saved before SelectCustomProtocol runs, since that call finds
            // it again through FindCustomProtocolPlan.
            configuration.UpdateCustomProtocolPlan(id, plan);
            await ConfigurationManager.SaveAsync();
            CustomProtocols.Add(new CustomProtocolItemViewModel(this, id, plan));
            SelectCustomProtocol(id);
        }

        private void LoadCustomProtocols()
        {
            var plans = ConfigurationManager.Current?.CustomProtocolPlans;
            if (plans == null)
                return;
            // Each entry's key is the protocol id and its value is the plan.
            foreach (var entry in plans)
                CustomProtocols.Add(new CustomProtocolItemViewModel(this, entry.Key, entry.Value));
        }
    }

    /// <summary>
    /// One row of the custom protocol list; its commands take the row's Id as parameter.
    /// </summary>
    public class CustomProtocolItemViewModel
    {
        public CustomProtocolItemViewModel(ProtocolSelectionPageModel owner, string id, IProtocolPlan plan)
        {
            Id = id;
            Plan = plan;
            // A string command parameter wins; a null or non-string one falls back to this row's
            // Id. The row can always be chosen.
            SelectCustomProtocolCommand = new BaseCommand(x => owner.SelectCustomProtocol(x as string ?? Id), x => true);
            ShowProtocolOptionsCommand = new AsyncCommand(x => owner.ShowProtocolOptionsAsync(x as string ?? Id));
        }

        public string Id { get; }
        public IProtocolPlan Plan { get; }
        /// <summary>
        /// Null when the row has no plan.
        /// </summary>
        public string Name => Plan?.Name;
        public IBaseCommand SelectCustomProtocolCommand { get; }
        public IBaseCommand ShowProtocolOptionsCommand { get; }
    }
}
