/*
 * Shows a device row that, after the user confirms, asks the device's PeldeTix handler for a flow
 * recalibration and then reruns flow calibration as a one-step wizard. The press handler runs on
 * the main thread: it shows the prompt, calls the model, pops navigation to the root and opens a
 * modal start-recording page whose wizard holds only the flow calibration step.
 */
using Humanizer;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.Threading;
using CYMENIA.Util;
using CYMENIA.UI.ViewModels;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Controls.Wizard.ViewModels;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreInfoRecalibrateSyringeViewCell : ViewCell
    {
        readonly MoreInfoRecalibrateSyringeViewCellModel model;

        public MoreInfoRecalibrateSyringeViewCell(MoreInfoRecalibrateSyringeViewCellModel _model)
        {
            InitializeComponent();
            model = _model;
            BindingContext = model;
            TapButton.Pressed += TapButton_Pressed;
        }

        void TapButton_Pressed(object sender, EventArgs e)
        {
            ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                // Only the exact "Yes" reply goes on; Cancel or any other returned text ends the
                // handler with nothing changed.
                var result = await UIHelper.ShowAlertAsync("PeldeTix Analyzer", "Re-do flow calibration now?", "Yes", null, "Cancel", false);
                if (result.Equals("Yes"))
                {
                    model?.RequestSyringeRecalibration();
                    await NavigationUtil.PopToRootAsync(ViewModel.GetNavigation());

                    var items = new WizardItemViewModel[] { new StartRecording.FlowCalibrateVmProPageModel() };

                    // The page is disposed once the awaited modal display returns.
                    using (var page = new StartRecording.StartRecordingPage(new StartRecording.StartRecordingPageModel(new WizardViewModel(items))))
                    {
                        await page.ShowModalAsync(ViewModel.GetNavigation());
                    }
                }
            }, true));
        }

        public Data.Session CurrentSession { get => DefaultServiceLocator.Get<Data.SessionManager>().CurrentSession; }
    }
}
