/*
 * A start-page step titled for device connection. Pressing next only marks it complete and moves
 * the parent to the next step.
 */
using CYMENIA.UI.Pages.SettingsPage;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.StartPage
{
    public class StepSetupDevicesViewModel : StepViewModel
    {
        #region Constructors

        public StepSetupDevicesViewModel(StartPageViewModel parent)
            : base(parent)
        {
            Title = "Connect your devices";
            IsVisible = true;
        }

        #endregion Constructors

        #region Methods

        protected override void OnNext()
        {
            // Marked complete before the base call, which asks the parent to go to the next step.
            IsComplete = true;
            base.OnNext();
        }

        #endregion Methods
    }
}
