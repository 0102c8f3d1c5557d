/*
 * A start-page step for cloud connection. Pressing next does nothing while a cloud login is in
 * progress.
 */
using CYMENIA.UI.Pages.SettingsPage;

namespace CYMENIA.UI.Pages.StartPage.Steps
{
    class StepSetupCloudViewModel : StepViewModel
    {
        #region Constructors

        public StepSetupCloudViewModel(StartPageViewModel parent) : base(parent)
        {
            Title = "Connect VM Cloud";
            IsVisible = true;
        }

        #endregion Constructors

        #region Methods

        protected override void OnNext()
        {
            // While the login is busy the step stays incomplete and the parent is not advanced.
            // The user must press next again after login finishes.
            if (CYMENIA.Util.DefaultServiceLocator.Get<CYMENIA.Cloud.ICloudManager>().IsLoginBusy)
            {
                return;
            }
            IsComplete = true;
            base.OnNext();
        }

        #endregion Methods
    }
}
