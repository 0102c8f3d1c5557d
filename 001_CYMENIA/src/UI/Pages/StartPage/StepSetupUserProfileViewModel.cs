/*
 * A start-page step for the athlete profile. When the step begins and no cloud user is logged in,
 * it sets up a default offline organization before the step's normal start.
 */
using System.Threading.Tasks;
using CYMENIA.Data;
using CYMENIA.UI.Pages.AthletePage;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.StartPage
{
    public class StepSetupUserProfileViewModel : StepViewModel
    {
        #region Constructors

        public StepSetupUserProfileViewModel(StartPageViewModel parent)
            : base(parent)
        {
            Title = "Create athlete profile";
            IsVisible = true;
        }

        public override async Task OnBeginStepAsync()
        {
            OrganizationManager mgr = DefaultServiceLocator.Get<OrganizationManager>();

            // The setup is awaited before the base method runs. So the step's controls stay in
            // their previous state until setup has finished, and then the base delay starts.
            if (!DefaultServiceLocator.Get<Cloud.ICloudManager>().IsLoggedIn)
            {
                await mgr.SetupDefaultOfflineOrganizationAsync();
            }

            await base.OnBeginStepAsync();
        }

        #endregion Constructors

        #region Methods

        protected override void OnNext()
        {
            // Marked complete, then the base call moves the parent to the next step.
            IsComplete = true;
            base.OnNext();
        }

        #endregion Methods
    }
}
