/*
 * A start-page step for connecting devices: it is shown with a fixed title, and pressing next
 * marks it complete and lets the base logic advance the parent.
 */
using CYMENIA.BaseTypes;

#pragma warning disable IDE1006

namespace CYMENIA.UI.Pages.StartPage
{
    public class StepSetupDevicesViewModel : StepViewModel
    {
        public StepSetupDevicesViewModel(StartPageViewModel parent)
            : base(parent)
        {
            Title = "Connect your devices";
            IsVisible = true;
        }

        protected override void OnNext()
        {
            IsComplete = true;
            base.OnNext();
        }
    }
}
