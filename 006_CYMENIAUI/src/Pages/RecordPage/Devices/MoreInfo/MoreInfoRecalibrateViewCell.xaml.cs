/*
 * Shows a device row that, after confirmation, asks the PeldeTix handler for an ambient gas
 * recalibration and then reruns ambient gas calibration in a one-step wizard. The press handler
 * runs on the main thread; the request goes out first, then navigation returns to the root so the
 * modal start-recording page opens over it.
 */
using Humanizer;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.Threading;
using CYMENIA.Util;
using CYMENIA.UI.Controls;
using CYMENIA.UI.ViewModels;
using CYMENIA.UI.Controls.Wizard.ViewModels;


namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreInfoRecalibrateViewCell : ViewCell
    {
        readonly MoreInfoRecalibrateViewCellModel model;

        public MoreInfoRecalibrateViewCell(MoreInfoRecalibrateViewCellModel _model)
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
                var result = await UIHelper.ShowAlertAsync("PeldeTix Analyzer", "Re-calibrate now?", "Yes", null, "Cancel", false);
                if (result.Equals("Yes"))
                {
                    // The null-conditional call skips the request when no model was supplied, and
                    // the model itself ignores devices without a PeldeTix handler.
                    model?.RequestAmbientGasRecalibration();
                    await NavigationUtil.PopToRootAsync(ViewModel.GetNavigation());

                    var ambientGasCalibrateVmProPageModel = new StartRecording.AmbientGasCalibrateVmProPageModel(false);

                    var items = new WizardItemViewModel[] { ambientGasCalibrateVmProPageModel };

                    // One wizard item makes ambient gas calibration the only step; the page is
                    // disposed after the awaited modal display returns.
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
