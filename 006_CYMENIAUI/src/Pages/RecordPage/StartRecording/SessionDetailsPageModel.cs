/*
 * Collects the name, notes and activity type for a new recording as one step of the
 * start-recording wizard. The constructor fills the activity picker once. ShowAsync then
 * preselects an activity only when none is chosen yet, using the protocol plan from the shared
 * ProtocolSettingsPageModel and the current athlete profile, so a choice the user made survives
 * revisits.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.UI.Controls.Wizard;
using CYMENIA.UI.Controls.Wizard.ViewModels;
using CYMENIA.UI.Pages.ProtocolPage;
using CYMENIA.UI.Util;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    public class SessionDetailsPageModel : BaseStartRecordingPageModel
    {
        private readonly ProtocolSettingsPageModel _protocolSettingsPageModel;
        private string _sessionName;
        private string _sessionNotes;

        public PickerViewModel ActivityTypeViewModel { get; } = new PickerViewModel();

        public SessionDetailsPageModel(ProtocolSettingsPageModel protocolSettingsPageModel)
            : base("Enter Session Details")
        {
            _protocolSettingsPageModel = protocolSettingsPageModel;

            // Entries follow ActivityTypeOrder and leave out Unknown, so Unknown can never be
            // picked; each label comes from the enum's description.
            foreach (var activityType in Common.Data.TypeExtensions.ActivityTypeOrder.All())
            {
                if (activityType == ActivityType.Unknown)
                {
                    continue;
                }
                ActivityTypeViewModel.Add(DescriptionHelper.GetEnumDescription(activityType), activityType);
            }
        }

        public string SessionName
        {
            get => _sessionName;
            set => SetProperty(ref _sessionName, value);
        }

        public int SessionNameMaxLength => 128;

        public string SessionNotes
        {
            get => _sessionNotes;
            set => SetProperty(ref _sessionNotes, value);
        }

        /// <summary>
        /// Falls back to Unknown when nothing is selected, a value the picker itself never offers.
        /// </summary>
        public ActivityType ActivityType => (ActivityType?)ActivityTypeViewModel.SelectedItem?.Value ?? ActivityType.Unknown;

        public override async Task ShowAsync()
        {
            await base.ShowAsync();

            if (ActivityTypeViewModel.SelectedItem == null)
            {
                var person = DefaultServiceLocator.Get<AthleteProfileManager>().Current;

                var protocol = _protocolSettingsPageModel?.ProtocolPlan;
                // Graded exercise (step test) protocols always preselect (treadmill) running; other protocols reuse
                // the last activity for this protocol and athlete, unless it is absent or Unknown.
                if (protocol != null
                    && protocol.Type == ProtocolPlanType.StepTest)
                {
                    ActivityTypeViewModel.SetSelectedItemByValue(ActivityType.Running);
                }
                else
                {
                    // try to use last
                    var last = ConfigurationManager.Current?.GetLastUsedActivityType(protocol, person);
                    if (last != null && last != ActivityType.Unknown)
                    {
                        ActivityTypeViewModel.SetSelectedItemByValue(last);
                    }
                }
            }
        }
    }
}
