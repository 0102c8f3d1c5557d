using System.Threading.Tasks;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.UI.Pages.RootPage;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    /// <summary>
    /// View-model for the confirm athlete page.
    /// </summary>
    class ConfirmAthletePageModel : PageViewModel<object>
    {
        /// <summary>
        /// The parent view-model.
        /// </summary>
        private StartRecordingPageModel _parentVM;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfirmAthletePageModel"/> class.
        /// </summary>
        /// <param name="parentVM">The parent view-model.</param>
        public ConfirmAthletePageModel(StartRecordingPageModel parentVM) : base(null)
        {
            _parentVM = parentVM;

            NextCommand = new BaseCommand(OnNextCommand);
            ChangeCommand = new AsyncCommand(OnChangeCommandAsync);

            // Values are read once here, so later changes to the current organization or athlete
            // are not reflected until a new instance is built.
            UpdateData();
        }

        /// <summary>
        /// Gets the next command.
        /// </summary>
        public IBaseCommand NextCommand { get; }

        /// <summary>
        /// Gets the change command.
        /// </summary>
        public IBaseCommand ChangeCommand { get; }

        /// <summary>
        /// Gets the name of the organization.
        /// </summary>
        public string OrganizationName { get; private set; }

        /// <summary>
        /// Gets the name of the athlete.
        /// </summary>
        public string AthleteName { get; private set; }

        /// <summary>
        /// Gets the height value of the athlete.
        /// </summary>
        public string HeightValue { get; private set; }

        /// <summary>
        /// Gets the weight value of the athlete.
        /// </summary>
        public string WeightValue { get; private set; }

        /// <summary>
        /// Gets the sex value of the athlete.
        /// </summary>
        public string SexValue { get; private set;}

        /// <summary>
        /// Gets the age value of the athlete.
        /// </summary>
        public string AgeValue { get; private set; }

        /// <summary>
        /// Updates the data.
        /// </summary>
        private void UpdateData()
        {
            OrganizationManager organizationManager = DefaultServiceLocator.Get<OrganizationManager>();
            AthleteProfileManager athleteProfileManager = DefaultServiceLocator.Get<AthleteProfileManager>();

            OrganizationName = ValidateValue(organizationManager.Current?.Name);
            AthleteName = ValidateValue(athleteProfileManager.Current?.Name);
            HeightValue = ValidateValue(athleteProfileManager.Current?.HeightAndUnits);
            WeightValue = ValidateValue(athleteProfileManager.Current?.WeightAndUnits);
            // When there is no current athlete, the null-conditional turns the whole expression
            // into null, so the dash is shown. A present athlete always yields a non-empty enum or
            // number string here.
            SexValue = ValidateValue(athleteProfileManager.Current?.Sex.ToString());
            AgeValue = ValidateValue(athleteProfileManager.Current?.Age.ToString());
        }

        /// <summary>
        /// Validates the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The validated value.</returns>
        private string ValidateValue(string value)
        {
            // Null and empty both become "-", so the page never shows a blank field.
            return string.IsNullOrEmpty(value) ? "-" : value;
        }

        /// <summary>
        /// Handles the command event on next.
        /// </summary>
        private void OnNextCommand()
        {
            // Fire-and-forget, so the command returns at once and a second tap can start another
            // NextAsync before the first completes.
            ThreadHelper.Forget(_parentVM.NextAsync());
        }

        /// <summary>
        /// Handles the command event on change
        /// </summary>
        /// <returns>The awaitable <see cref="Task"/> object.</returns>
        private async Task OnChangeCommandAsync()
        {
            // Cancel runs before the tab switch, so the recording flow is closed and the athletes
            // list is reached from the root page rather than from inside the start-recording
            // steps.
            _parentVM.CancelCommand.Execute(null);
            // Assumes the application's main page is a RootPage; any other main page makes this
            // cast throw.
            await ((RootPage.RootPage)Application.Current.MainPage).ShowAthletesTabAsync();
        }
    }
}
