/*
 * Wizard page view model for starting a recording that adds no members of its own; its constructor
 * only passes the WizardViewModel to WizardPageViewModel.
 */
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Core.Message;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.Services.Firmware;
using CYMENIA.UI.Controls.Wizard.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    public class StartRecordingPageModel : Controls.Wizard.ViewModels.WizardPageViewModel
    {
        public StartRecordingPageModel(WizardViewModel wizardViewModel)
            : base(wizardViewModel)
        {
        }
    }
}
